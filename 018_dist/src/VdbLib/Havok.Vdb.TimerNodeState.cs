using System.Collections.Concurrent;
using System.Windows.Media;

namespace Havok.Vdb
{
    ///<summary>
    /// Stores ITimerNode state, such as display color and enabled options, separate from the hkMonitorStreamAnalyzer
    /// nodes.
    ///</summary>
    internal class TimerNodeState
    {
        /// <summary>
        /// This state is held apart from the native nodes so it outlives them.
        /// TimerNodeStateStorage keys it by Path + Name.
        /// </summary>
        private ITimerNode.EnabledFlags m_enabled;
        private System.Windows.Media.Color m_color;

        public ITimerNode.EnabledFlags Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }

        public System.Windows.Media.Color Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
            }
        }

    }
}
