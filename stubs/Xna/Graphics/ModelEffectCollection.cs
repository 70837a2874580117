// Stands in for XNA 3.1: Microsoft.Xna.Framework.Graphics.ModelEffectCollection.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The distinct effects of a mesh's parts; it follows ModelMeshPart.Effect as it is set.</summary>
    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection()
            : base(new List<Effect>())
        {
        }

        internal void Refresh(ModelMeshPartCollection parts)
        {
            Items.Clear();
            foreach (ModelMeshPart part in parts)
            {
                if (part.Effect != null && !Items.Contains(part.Effect))
                    Items.Add(part.Effect);
            }
        }
    }
}
