/*
 * Event arguments that carry a single value of any type in m_Data.
 */
namespace DorlaTia.BlackfinCore
{
    class  BlackfinEventArgs <T>: System.EventArgs
    {
    public T m_Data;

    public BlackfinEventArgs(T data)  {         m_Data = data;     } 

    }
}
