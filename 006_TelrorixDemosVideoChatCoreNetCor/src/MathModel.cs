/*
 * Serializable holder of two integers, each zero until set, with no logic of its own.
 */
namespace Telrorix.Demos.VideoChat.Core.NetCore
{
    [System.Serializable]
    public class MathModel
    {
        public int FirstAddEnd
        {
            get;
            set;
        }

        public int SecondAddEnd
        {
            get;
            set;
        }
    }
}
