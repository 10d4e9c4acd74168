/*
 * Builds one changelog entry from a string dictionary: the version text, a visibility channel
 * parsed from an integer string, and four optional sections read from a JSON object nested in the
 * Changelog value.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using TorleLix.Common;

namespace TorleLix.Updater
{
    public class ChangelogInfo
    {
        public ChangelogInfo(Dictionary<string, string> data)
        {
            Version = data["Version"];
            // The value must be an integer string; "1", for example, is cast to the UpdateChannel
            // member with value 1, and a non-numeric value throws.
            Visible = (UpdateChannel)Convert.ToInt32(data["isvisible"]);
            var changelog = JsonSerializer.Deserialize<Dictionary<string, string>>(
                data["Changelog"],
                SFSerializerContext.Default.DictionaryStringString);
            // A section that is absent from the JSON leaves its property null.
            if (changelog.TryGetValue("Neuerungen", out string f))
            {
                NewFeatures = f;
            }
            if (changelog.TryGetValue("Änderungen", out string ch))
            {
                Changes = ch;
            }
            if (changelog.TryGetValue("Bugfixes", out string b))
            {
                Bugfixes = b;
            }
            if (changelog.TryGetValue("Entferntes", out string r))
            {
                RemovedFeatures = r;
            }
        }
        public string Version { get; private set; }
        public UpdateChannel Visible { get; private set; }
        public string NewFeatures { get; private set; }
        public string Changes { get; private set; }
        public string Bugfixes { get; private set; }
        public string RemovedFeatures { get; private set; }
    }
}
