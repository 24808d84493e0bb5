using Foundation;

namespace DogaRec
{
    partial class AppDelegate
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
