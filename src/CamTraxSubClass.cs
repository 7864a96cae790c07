/*
 * Abstract base class whose constructor stores the given CamTraxAPI instance in a private field.
 */
namespace CamTraxAPIWrapper
{
    public abstract class CamTraxSubClass
    {
        private CamTraxAPI m_instance = null;

        public CamTraxSubClass(CamTraxAPI instance)
        {
            this.m_instance = instance;
        }
    }
}
