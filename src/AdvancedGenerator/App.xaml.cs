using System.Windows;

namespace AdvancedGenerator
{
    public partial class App : Application
    {
    }
}
