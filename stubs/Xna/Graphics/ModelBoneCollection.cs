// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelBoneCollection.
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// No lookup by bone name, unlike XNA's.
    /// </summary>
    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(ModelBone[] bones)
            : base(bones)
        {
        }
    }
}
