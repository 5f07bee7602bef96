/*
 * Defines an Entry subclass with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace BrilaRo.CustomComponents
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
        }
    }
}
