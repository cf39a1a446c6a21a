// Stand-in for Keen.Core (the Keen IO analytics client; the package is not served here).
// Nothing is sent anywhere: AddEvent only checks its arguments and drops the event.
using System;
using System.Collections.Generic;
using Keen.Core.DataEnrichment;

namespace Keen.Core
{
    public class ProjectSettingsProvider
    {
        public string ProjectId { get; }
        public string MasterKey { get; }
        public string WriteKey { get; }
        public string ReadKey { get; }

        public ProjectSettingsProvider(string projectId, string masterKey = "", string writeKey = "", string readKey = "")
        {
            ProjectId = projectId;
            MasterKey = masterKey;
            WriteKey = writeKey;
            ReadKey = readKey;
        }
    }

    public class KeenClient
    {
        public ProjectSettingsProvider Settings { get; }

        public KeenClient(ProjectSettingsProvider settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public void AddEvent(string collection, object eventInfo, IEnumerable<AddOn> addOns = null)
        {
            if (string.IsNullOrWhiteSpace(collection)) throw new ArgumentNullException(nameof(collection));
            if (eventInfo == null) throw new ArgumentNullException(nameof(eventInfo));
        }
    }
}

namespace Keen.Core.DataEnrichment
{
    public class AddOn
    {
    }
}
