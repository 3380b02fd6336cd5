/*
 * Root and TargetVoice are plain data holders in the shape of the JSON file: a root object whose
 * TargetVoices list holds items with four string fields each.
 */
using System.Collections.Generic;

namespace TordaVan.EffectControls.MagicVoice2
{
    /// <summary>
    /// The content of pretrain_target\TargetVoices.json.
    /// </summary>
    public class Root
    {
        public List<TargetVoice> TargetVoices { get; set; }
    }

    public class TargetVoice
    {
        public string friendlyName { get; set; }
        public string fileName { get; set; }
        public string targetName { get; set; }
        public string gender { get; set; }
    }
}
