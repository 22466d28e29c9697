using System;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// Common base of the remote module settings held by ModuleData.Remote.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(VideoRackRemoteData))]
    [XmlInclude(typeof(VideohubRemoteData))]
    public abstract class RemoteData
    {
        protected RemoteData()
        {
        }
    }
}
