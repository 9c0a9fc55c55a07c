using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ValsaLix.MVVMLib
{
    public static class KVisualTreeHelper
    {
        /// <summary>
        /// The nearest element of type T from current upwards, current included, or null. Elements
        /// outside the visual tree (such as a Run in a text block) are left through their logical
        /// parent.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                T match = current as T;
                if (match != null)
                {
                    return match;
                }

                if (current is Visual || current is Visual3D)
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                else
                {
                    current = LogicalTreeHelper.GetParent(current);
                }
            }

            return null;
        }
    }
}
