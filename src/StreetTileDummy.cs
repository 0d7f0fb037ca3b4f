using Valteren.Game;
using DG.Tweening;

/// <summary>
/// Does nothing beyond marking itself connected, so sides and mesh are never rebuilt.
/// </summary>
public class StreetTileDummy : StreetTile
{
    // dummy class only because the asset file requires a StreetTile script component
    public StreetTileDummy() {}

    public override void Init()
    {
        _connected = true;
    }

    public override void EnableSides() {}

    public override void UpdateMesh(bool connected) {}
}
