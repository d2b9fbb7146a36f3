/*
 * Mirrors the suite manifest JSON, which System.Text.Json maps onto these properties by the
 * snake_case names in the attributes. A key absent from the JSON leaves the property at its
 * initializer default, and Apps receives one AppItem per entry in the "apps" array.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Hub_Manager.Models
{
    public class SuiteManifest
    {
        [JsonPropertyName("suite_name")]
        public string SuiteName { get; set; } = "KalandraHub";
        
        [JsonPropertyName("version")]
        public string Version { get; set; } = "0.1";

        [JsonPropertyName("shared_runtime_path")]
        public string SharedRuntimePath { get; set; } = "SharedRuntime";

        [JsonPropertyName("shared_libs_path")]
        public string SharedLibsPath { get; set; } = "SharedLibs";

        [JsonPropertyName("updater_path")]
        public string UpdaterPath { get; set; } = "Update.exe";

        [JsonPropertyName("apps")]
        public List<AppItem> Apps { get; set; } = new();
    }
}
