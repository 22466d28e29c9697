using System;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// Common base of the module outputs.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(BmdOutputData))]
    [XmlInclude(typeof(DisplayOutputData))]
    [XmlInclude(typeof(NdiOutputData))]
    public abstract class OutputData
    {
        protected OutputData()
        {
        }
    }
}
