/*
 * Plain mutable pair of integer screen coordinates used for gesture endpoints.
 */
namespace MHook.Models
{
    public class Position
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
