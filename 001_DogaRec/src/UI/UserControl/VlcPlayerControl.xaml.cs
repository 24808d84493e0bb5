/*
 * Declares the code-behind of the VlcPlayerControl WPF user control, which has an empty
 * constructor and defines no fields, methods or handlers.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using System.Runtime.Remoting.Channels;

namespace DogaRec.UI.UserControl
{
    /// <summary>
    /// VlcPlayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VlcPlayerControl : System.Windows.Controls.UserControl
    {
        public VlcPlayerControl()
        {
        }
    }
}
