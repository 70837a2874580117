// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelMeshPartCollection.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(ModelMeshPart[] parts)
            : base(parts)
        {
        }
    }
}
