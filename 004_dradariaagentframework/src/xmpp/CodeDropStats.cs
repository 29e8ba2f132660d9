using System;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace dradaria.agent.UpdateClient
{
    /// <summary>
    /// The outcome of one applied code drop, as the maintenance service records it in
    /// config/AppliedCodeDrops/Codedrop*.xml and CodeDrop reports it to the server.
    /// </summary>
    [Serializable]
    public class CodeDropStats
    {
        [XmlIgnore]
        private ILog logger;

        public string CodeDropID;
        public string CodeDropFileName;
        [XmlElement("FinalStatus")]
        public string finalStatus;
        public string ApplyTime;

        public CodeDropStats()
        {
        }

        public CodeDropStats(ILog logger)
        {
            this.logger = logger;
        }

        [XmlIgnore]
        public string FinalStatus
        {
            get { return finalStatus; }
        }

        /// <summary>
        /// The stats in the file; these (empty) when it cannot be read.
        /// </summary>
        public CodeDropStats ReadXML(string fileName)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    CodeDropStats stats = (CodeDropStats)new XmlSerializer(typeof(CodeDropStats)).Deserialize(stream);
                    stats.logger = logger;
                    return stats;
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                    logger.ErrorFormat("CodeDropStats.ReadXML: cannot read {0}: {1}", fileName, e.Message);
                return this;
            }
        }
    }
}
