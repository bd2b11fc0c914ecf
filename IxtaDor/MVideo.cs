/*
 * Overrides only the parameterless draw to do nothing; the other draw overloads are inherited.
 */
namespace IxtaDor
{
    public class MVideo : Control
    {
        public override void draw()
        {
        }
    }
}
