/*
 * Defines the payload of the wrapper's events and a delegate for handling them. The payload is a
 * kind (button, shake or slider), a number and a float parameter. Handlers receive the sender plus
 * these args.
 */
using System;

namespace CamTraxAPIWrapper
{
    public enum CamTraxEventTypes
    {
        Button = 0,
        Shake = 1,
        Slider = 2,
    }

    public delegate void CamTraxEventHandler(object sender, CamTraxEventArgs e);

    public class CamTraxEventArgs : EventArgs
    {
        public CamTraxEventTypes EventType = CamTraxEventTypes.Button;
        public int EventNumber = -1;
        public float EventParameter = 0;

        /// <summary>
        /// This is the only constructor, so every instance sets all three fields and the defaults
        /// above never survive.
        /// </summary>
        public CamTraxEventArgs(CamTraxEventTypes eventType, int eventNumber, float eventParameter)
        {
            this.EventType = eventType;
            this.EventNumber = eventNumber;
            this.EventParameter = eventParameter;
        }



    }

}
