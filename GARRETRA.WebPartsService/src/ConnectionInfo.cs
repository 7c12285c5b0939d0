/*
 * Serializable data contract holding the machine, port and credential fields for a connection,
 * with no logic of its own.
 */
using System.Runtime.Serialization;

namespace GARRETRA.WebPartsService
{
    [DataContract]
    public class ConnectionInfo
    {
        [DataMember]
        public string Machine;
        [DataMember]
        public int Port;
        [DataMember]
        public string User;
        [DataMember]
        public string TrustedUser;
        [DataMember]
        public string Password;
    }
}
