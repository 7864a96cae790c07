/*
 * Window size choices run from 1 (Double) to 4 (Small). No member has the value zero, which is the
 * enum's default.
 */
using System;

namespace CamTraxAPIWrapper
{
    public enum CamTraxWindowSizes
    {
        Double = 1,
        Large = 2,
        Medium = 3,
        Small = 4,
    }
}
