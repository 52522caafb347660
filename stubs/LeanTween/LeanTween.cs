// Replacement for LeanTween (namespace DentedPixel): the game names the namespace in a using line and calls none of LeanTween's members.
namespace DentedPixel
{
    /// <summary>LeanTween's tween engine; the game calls none of it, so it holds nothing.</summary>
    internal static class LeanTween { }
}
