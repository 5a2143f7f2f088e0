/*
 * Builds a tree of VirtualBlackfin devices, each node holding its device, an interface byte and
 * four child lists, one per interface. AddTopologyMember attaches children by interface index, and
 * Find walks the tree depth first to locate a device by its CanID.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorlaTia.BlackfinCore
{
    internal class BlackfinTopologyNode 
    {
        VirtualBlackfin m_vbf = null;
        byte m_iface;
        public VirtualBlackfin VBF { get { return m_vbf; } }

        public byte Interface { get { return m_iface; } }

        /// <summary>
        /// Slot i holds the nodes attached on interface i; Init fills every slot with an empty
        /// list.
        /// </summary>
        List<BlackfinTopologyNode>[] m_children = new List<BlackfinTopologyNode>[4];
        public List<BlackfinTopologyNode>[] Children { get { return m_children; } }   
     


        public BlackfinTopologyNode()
        {
            Init();
        }
        public BlackfinTopologyNode(VirtualBlackfin vbf, byte iface) 
        {
            Init();
            m_vbf = vbf;
            m_iface = iface;
        }
        /// <summary>
        /// Clears the device and interface and replaces the children array, so calling it on a
        /// built node drops its whole subtree.
        /// </summary>
        public void Init()
        {
            m_vbf = null;
            m_iface = 0;
            m_children = new List<BlackfinTopologyNode>[4];
            for (int i = 0; i < 4; i++) //4 is maximum children for any master node, referring to tier 2 or the four interfaces of the master 
            {
                m_children[i] = new List<BlackfinTopologyNode>();
            }
        }
        public void SetVBF(VirtualBlackfin vbf)
        {
            m_vbf = vbf;
        }

        /// <summary>
        /// A node with no device returns null at once, so its children are never searched. The
        /// search goes through interfaces 0 to 3, and each list in insertion order, and returns the
        /// first match.
        /// </summary>
        public  BlackfinTopologyNode Find(byte id) 
        {
            BlackfinTopologyNode rtnNode = null;
            if(m_vbf == null)
            {
                return null;
            }
            else if (m_vbf.CanID == id) 
            {
                return this;
            }
            List<BlackfinTopologyNode>[] members = m_children;
            for(int i = 0; i < members.Length; i++)
            {
                List<BlackfinTopologyNode> nodes = members[i];
                foreach (BlackfinTopologyNode node in nodes)
                {
                    BlackfinTopologyNode test = node.Find(id);
                    if(test != null)
                    {
                        rtnNode = test;
                        break; //break from the enumerator, set a flag to break from the loop, then break from the func
                    }
                }
                if (rtnNode != null)
                {
                    break;
                }
            }
            return rtnNode;
        }

        /// <summary>
        /// inf indexes the children array directly, so a value above 3 throws, and the same node
        /// can be added more than once.
        /// </summary>
        public  void AddTopologyMember(byte inf, BlackfinTopologyNode topMember)
        {
            m_children[inf].Add(topMember);
        }


 

    }
}
