using System.Windows.Controls;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Derives from <see cref="ColorButtonBase"/> defining a button whose colors are programmatically changeable.
    /// </summary>
    internal partial class SimpleColorButton : ColorButtonBase
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleColorButton"/> class.
        /// </summary>
        public SimpleColorButton()
        {
            // The button binds to its own properties, so the data context is set before the XAML
            // is loaded.
            this.DataContext = this;
            InitializeComponent();
        }        

    }
}
