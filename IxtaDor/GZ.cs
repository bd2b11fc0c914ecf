/*
 * Adds nothing to GX; GX's static members are also reached through this name.
 */
using System.Windows.Forms;

namespace IxtaDor
{
    public class GZ : GX
    {
    }
}
