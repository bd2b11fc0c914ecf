/*
 * Gives the class an empty constructor and one static field shared by all instances.
 */
namespace MELVOTRO
{
    using System.Windows.Forms;
    using System.Numerics;

    public partial class TUJoy
    {
        public TUJoy()
        {
        }

        private static uint sIdx = 0;
    }
}
