using System;

namespace Bellanor
{
	/// <summary>
	/// One asset of a data package (editor side): which level needs it, an optional bundle of its
	/// own and the sprite atlas it is packed in.
	/// </summary>
	[Serializable]
	public class DataAsset
	{
		public string name;
		public Type type;
		public int loadLevel;
		public string specificBundle;
		public bool useAtlas;
		public DataPackage customDataPackage;

		string _atlasTag = string.Empty;

		public DataAsset() { }

		public DataAsset(string name, Type type, int loadLevel)
		{
			this.name = name;
			this.type = type;
			this.loadLevel = loadLevel;
		}

		public void SetAtlasTag(string tag)
		{
			_atlasTag = tag ?? string.Empty;
		}
	}
}
