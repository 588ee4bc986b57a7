/*
 * Adds a protected integer field named count to a WPF Window base class.
 */
using System.Windows;

namespace MAMP {

    public class AbstractWindow : Window {
        protected int count;
    }
}
