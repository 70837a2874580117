// Stands in for XNA 3.1: Microsoft.Xna.Framework.IGameComponent.
namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }
}
