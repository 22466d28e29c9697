/*
 * Abstract base for input settings; its XmlInclude attributes let XmlSerializer store
 * ModuleData.Input as an NDI, BMD or DirectShow subclass and read it back.
 */
using System;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// Settings common to the input modules.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(NdiInputData))]
    [XmlInclude(typeof(BmdInputData))]
    [XmlInclude(typeof(DirectShowInputData))]
    public abstract class InputData
    {
        protected InputData()
        {
            Volume = 1f;
        }

        public float Volume { get; set; }
    }
}
