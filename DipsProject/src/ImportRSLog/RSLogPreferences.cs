/*
 * Holds the RSLog connection preferences as data contract members and passes the file name
 * RSLogPreferences.txt to the Preferences base. SaveServerCompanyAndUserName defaults to true and
 * the strings default to empty rather than null.
 */
using System.Runtime.Serialization;
using LORRAVIA.CommonCode;

namespace DipsProject.ImportRSLog
{
    [DataContract]
    public class RSLogPreferences : Preferences<RSLogPreferences>
    {
        [DataMember]
        public bool SaveServerCompanyAndUserName { get; set; } = true;

        [DataMember]
        public bool UseCustomServer { get; set; }

        [DataMember]
        public string CustomServer { get; set; } = string.Empty;

        [DataMember]
        public string Company { get; set; } = string.Empty;

        [DataMember]
        public string Username { get; set; } = string.Empty;

        public RSLogPreferences(ISystemInformation systemInformation) : base(systemInformation, "RSLogPreferences.txt") { }


        protected override void copyProperties(RSLogPreferences other)
        {
            // A null source leaves every current value as it is; otherwise all five members are
            // copied.
            if (other != null)
            {
                this.SaveServerCompanyAndUserName = other.SaveServerCompanyAndUserName;
                this.UseCustomServer = other.UseCustomServer;
                this.CustomServer = other.CustomServer;
                this.Company = other.Company;
                this.Username = other.Username;
            }
        }


    }
}
