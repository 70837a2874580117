// Stands in for XNA 3.1: Microsoft.Xna.Framework.GamerServices.GamerServicesComponent (nothing to pump).
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
