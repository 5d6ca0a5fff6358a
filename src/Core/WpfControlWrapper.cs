/*
 * Embeds a WPF UserControl of type T as a child of a native window given by handle, at a size
 * fixed in the constructor. Open builds a new T and an HwndSource window of that size with the
 * control as its root visual. Close disposes that window and drops the control. GetBounds reports
 * the same fixed size.
 */
using System;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Aleator.Core
{
    public class WpfControlWrapper<T>
        where T : UserControl, new()
    {
        #region Fields (4) 

        private HwndSource _hwndSource;
        private int _width;
        private int _height;
        private T _instance;

        #endregion Fields 

        #region Constructors (1) 

        public WpfControlWrapper(int width, int height)
        {
            _width = width;
            _height = height;
        }

        #endregion Constructors 

        #region Properties (1) 

        public T Instance
        {
            // Null until Open runs and again after Close.
            get { return _instance; }
        }

        #endregion Properties 

        #region Methods (3) 

        // Public Methods (3) 

        public void Open(IntPtr hWnd)
        {
            _instance = new T();
            _instance.Width = _width;
            _instance.Height = _height;
            HwndSourceParameters parameters = new HwndSourceParameters("VST.NET Wpf Editor");
            parameters.ParentWindow = hWnd;
            parameters.Height = _height;
            parameters.Width = _width;
            // Combines the Win32 WS_CHILD and WS_VISIBLE styles, so the window sits visibly inside
            // the parent.
            parameters.WindowStyle = 0x40000000 | 0x10000000;
            _hwndSource = new HwndSource(parameters);
            _hwndSource.RootVisual = _instance;
        }

        public void GetBounds(out Rectangle rect)
        {
            rect = new Rectangle(0, 0, _width, _height);
        }

        public void Close()
        {
            // The null check lets Close run before Open or twice without error.
            if (_hwndSource != null)
            {
                _hwndSource.Dispose();
                _hwndSource = null;
            }
            _instance = null;
        }

        #endregion Methods 
    }
}
