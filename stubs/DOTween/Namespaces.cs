// Stand-in for DOTween (the outside tween library, namespace DG.Tweening): first-commit files import the namespace
// (StreetTileDummy) but call nothing in it, so an empty declaration is all that is needed.
namespace DG.Tweening {}
