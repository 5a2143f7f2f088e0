/*
 * Wraps a VirtualBlackfin, exposing its CanID and Build read-only, read afresh from it on each
 * access.
 */
using JaldeRix;
using DorlaTia;

namespace PeopleCounterModel
{
    public class NodeViewModel
    {
        internal DorlaTia.BlackfinCore.VirtualBlackfin m_vbf { get; set; }
        /// <summary>
        /// Throws NullReferenceException when m_vbf is null.
        /// </summary>
        public int CanID { get { return m_vbf.CanID; } }
        public string Build { get { return m_vbf.Build; } }

        internal NodeViewModel(DorlaTia.BlackfinCore.VirtualBlackfin vbf)
        {
            m_vbf            = vbf;
        }
    }
}
