using System.Windows.Controls;
using DorlaTia.BlackfinCore;

namespace JaldeRix
{
    /// <summary>
    /// Position and size of one canvas child, as saved and restored by CanvasControl.
    /// </summary>
    public class CanvasElement
    {
        public string Name { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
        public double Right { get; set; }
        public double Left { get; set; }
    }

    public enum ConnectionMode { IP, SERIAL, CR }

    public enum MenuState { CLOSED, OPEN }

    public enum UnitOfMeasurement { METRE, YARD }

    /// <summary>
    /// A unit's field of view as FOVControl draws it; coverages are radii.
    /// </summary>
    public interface IFOV
    {
        int FOVMaxCoverage { get; set; }
        int FOVMinCoverage { get; set; }
        int FOVTypicalCoverage { get; set; }
        bool IsWarmingUp { get; set; }
        int XPosition { get; set; }
        int YPosition { get; set; }
        int CommunicationsID { get; set; }
    }

    /// <summary>
    /// A dialog's title area: CanvasControl drags the dialog when a click lands on it.
    /// </summary>
    public class DraggableArea : Grid { }

    /// <summary>
    /// Carries the program's BlackfinEngine into ConnectionControl through a dependency property.
    /// </summary>
    public class BlackfinEngineWrapper
    {
        internal BlackfinEngine BlackfinEngine { get; set; }
    }
}
