/*
 * Fills the About window from the executing assembly. The product name comes from its
 * AssemblyProduct attribute, or from the assembly name when that attribute is absent, and the
 * version comes from the assembly version.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Console {
    /// <summary>
    /// Окно сведений о программе: название и версия из сборки.
    /// </summary>
    public partial class AboutBox1 : Form {
        public AboutBox1() {
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyProductAttribute product = (AssemblyProductAttribute)System.Attribute.GetCustomAttribute(
                assembly, typeof(AssemblyProductAttribute));
            labelProductName.Text = (product != null) ? product.Product : assembly.GetName().Name;
            labelVersion.Text = "Версия " + assembly.GetName().Version;
        }
    }
}
