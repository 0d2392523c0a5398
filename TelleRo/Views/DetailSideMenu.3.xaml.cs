using SlideOverKit;

namespace TelleRo.Views
{
    public partial class DetailSideMenu : SlideMenuView
    {
    }
}
