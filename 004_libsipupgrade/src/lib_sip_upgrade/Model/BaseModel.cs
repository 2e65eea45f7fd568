/*
 * Generic JSON frame envelope for Newtonsoft.Json that wraps a PayloadModel<T> carrying the typed
 * data. Optional members marked Ignore are left out of the output when they are null or at their
 * type default, so an unsigned, unencrypted frame has no signature, signMethod, encrypt or
 * encryptKey.
 */
using Newtonsoft.Json;
using System;

namespace lib_sip_upgrade.Model
{
    public class BaseModel<T>
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string signature { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string signMethod { get; set; }

        /// <summary>
        /// timestamp, type and payload have no attribute, so they are always written, even when
        /// zero or null.
        /// </summary>
        public Int64 timestamp { get; set; }
        public lib_sip_upgrade.Enum.EnumFrameType type { get; set; }

        public PayloadModel<T> payload { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public int encrypt { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string encryptKey { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string version { get; set; } = "v1.0.0";

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string head { get; set; } = "GVSGVS";

        /// <summary>
        /// Each new instance gets a fresh GUID in N format: 32 hex digits with no hyphens.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string requestId { get; set; } = Guid.NewGuid().ToString("N");
    }
}
