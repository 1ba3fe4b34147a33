using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NextHostSrv
{
    /// <summary>
    /// Una stampante di PrinterSettings.InstalledPrinters: l'elenco breve riempie solo il nome, i
    /// campi lasciati vuoti non compaiono nel JSON.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Settings
    {
        public string name;
        public bool? isDefault;
        public bool? isValid;
        public bool? supportsColor;
        public bool? canDuplex;
        public int? maximumCopies;
    }

    // .Net 4.52 e superiori [DataContract] funziona. Per versioni inferiori serve JSON.NET
    [System.Runtime.Serialization.DataContract]
    public class ConfigData
    {
        /// <summary>
        /// The field names are the JSON keys, so renaming a field changes what clients must send.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string fileName;
        [System.Runtime.Serialization.DataMember]
        public string json;
    }

    /// <summary>
    /// Esito di FileManager.UploadFile: nome remoto del file e sua lunghezza in byte.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class StreamUploadResult
    {
        [System.Runtime.Serialization.DataMember]
        public string remoteFileName;
        [System.Runtime.Serialization.DataMember]
        public long length;
    }

    public class MyContent
    {
        public byte[] Data { get; set; }
        public string PropertyName { get; set; }
        public string StringData { get; set; }
    }
}
