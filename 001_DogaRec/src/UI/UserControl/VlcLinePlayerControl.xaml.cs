/*
 * Declares the code-behind of the VlcLinePlayerControl WPF user control, which has an empty
 * constructor and no members.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace DogaRec.UI.UserControl {
    /// <summary>
    /// VlcLinePlayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VlcLinePlayerControl : System.Windows.Controls.UserControl {
        public VlcLinePlayerControl() {
        }
    }
}
