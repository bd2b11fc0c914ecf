/*
 * Adds nothing to Control; mPri stays null until a positive size is set.
 */
namespace IxtaDor
{
    public class Slider : Control
    {
        public Slider()
        {
        }
    }
}
