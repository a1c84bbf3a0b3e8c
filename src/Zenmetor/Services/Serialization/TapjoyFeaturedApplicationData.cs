/*
 * Holds the resume counter that TapjoyFeaturedApplicationManager saves as XML.
 */
namespace Zenmetor.Services.Serialization
{
    public class TapjoyFeaturedApplicationData
    {
        public int StartResumeCounter
        {
            get;
            set;
        }
    }
}
