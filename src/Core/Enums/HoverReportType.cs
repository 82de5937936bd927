using System.ComponentModel;

namespace Lightning.MAUI.Core.Enums
{
    public enum HoverReportType
    {
        /// <summary>
        /// Undefined is -1, not 0, so default(HoverReportType) is 0 and matches no member.
        /// </summary>
        [Description("Undefined")]
        Undefined = -1,

        [Description("Roof Exterior")]
        Roof = 2,

        /// <summary>
        /// FullExterior is implicitly 3, following Roof = 2.
        /// </summary>
        [Description("Full Exterior")]
        FullExterior,

        // Intentionally skipping 4, 5, 6, & 7
        // since we don't use Res Comm, 
        // and wouldn't treat Vertical/Horizontal, Res/Comm differently

        [Description("Interior")]
        Interior = 8
    }
}
