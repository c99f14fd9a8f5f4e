using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Properties;

namespace LanviTia.Gen7.Swimming.Common.ViewModels
{
    /// <summary>The diagnostics tab about the nodes of an RS-485 backplane.</summary>
    public class NodeInfoViewModel : ModelBase
    {
        public string HeaderInfo => Resources.NodeInfo;
    }
}
