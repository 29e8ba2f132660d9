/*
 * Text pattern, date pattern and date parse format, shared by four empty subclasses whose distinct
 * types let generic providers keep each pattern kind apart.
 */
using System;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable]
    public class TextWithDatePattern
    {
        public string TextPattern { get; set; }
        public string DatePattern { get; set; }
        public string ParseDateFormat { get; set; }
    }

    public class PreviewRollupForDotNetPattern : TextWithDatePattern
    {
    }

    public class PreviewRollupPattern : TextWithDatePattern
    {
    }

    public class SecurityOnlyUpdateForDotNetPattern : TextWithDatePattern
    {
    }

    public class SecurityOnlyUpdatePattern : TextWithDatePattern
    {
    }
}
