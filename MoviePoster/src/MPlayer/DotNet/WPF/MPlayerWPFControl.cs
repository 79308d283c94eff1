/*
 * Hosts a native child window inside WPF. BuildWindowCore creates an HwndSource parented to the
 * host's window, gives it an empty Grid as its content and returns its handle. DestroyWindowCore
 * disposes that same source when WPF tears the host down.
 */
using System.Windows.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using MPlayer.DotNet;


namespace MPlayer.DotNet.WPF
{
    public class MPlayerWPFControl : HwndHost 
    {
        const int WS_VISIBLE = 0x10000000;
        const int WS_CHILD = 0x40000000;
        HwndSource _source = null;

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {

            HwndSourceParameters sourceParams = new HwndSourceParameters()
            {
                ParentWindow = hwndParent.Handle,
                WindowStyle = (WS_VISIBLE | WS_CHILD)
            };

            sourceParams.SetSize(720, 480);

            _source = new HwndSource(sourceParams);

            


            Grid myDockPanel = new Grid();
            _source.RootVisual = myDockPanel;

            return new HandleRef(null, _source.Handle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
                _source.Dispose();
        }


        
    }
}
