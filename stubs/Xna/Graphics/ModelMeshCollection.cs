// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelMeshCollection.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// No lookup by mesh name, unlike XNA's.
    /// </summary>
    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(ModelMesh[] meshes)
            : base(meshes)
        {
        }
    }
}
