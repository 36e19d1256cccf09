namespace SolidReviveUI {
    public partial class App : System.Windows.Application {
    }
}
