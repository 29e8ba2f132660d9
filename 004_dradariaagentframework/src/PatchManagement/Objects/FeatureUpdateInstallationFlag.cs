/*
 * The flag record FeatureUpdateInstallationFlagProvider writes: the feature update id and the
 * local time the flag was set.
 */
using System;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    public class FeatureUpdateInstallationFlag
    {
        public string FeatureUpdateId { get; set; }

        public DateTime DateTimeLocal { get; set; }
    }
}
