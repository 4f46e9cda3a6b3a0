// Stands in for FairyGUI's GLoader, NTexture and Image: a loader takes a url and fills its image through
// LoadExternal (the game's GMyLoader, set with UIObjectFactory.SetLoaderExtension); textures are kept, not drawn.
// Carries the modified FairyGUI's NTexture fields (stuffColor, shader, maskTexture, maskUVOffst).
using UnityEngine;

namespace FairyGUI
{
	public class GLoader : GObject
	{
		string _url;
		Image _image = new Image();

		public string url
		{
			get { return _url; }
			set
			{
				if (_url == value)
					return;
				ClearContent();
				_url = value;
				LoadContent();
			}
		}

		public override string icon
		{
			get { return _url; }
			set { url = value; }
		}

		public Image image
		{
			get { return _image; }
		}

		public NTexture texture
		{
			get { return _image.texture; }
			set
			{
				url = null;
				_image.texture = value;
			}
		}

		public Color color
		{
			get { return _image.color; }
			set { _image.color = value; }
		}

		void LoadContent()
		{
			if (string.IsNullOrEmpty(_url))
				return;
			if (_url.StartsWith("ui://"))
			{
				// the package carries no images: a package url loads nothing
				onExternalLoadFailed();
				return;
			}
			LoadExternal();
		}

		void ClearContent()
		{
			_image.texture = null;
		}

		protected virtual void LoadExternal()
		{
			Texture2D tex = (Texture2D)Resources.Load(_url, typeof(Texture2D));
			if (tex != null)
				onExternalLoadSuccess(new NTexture(tex));
			else
				onExternalLoadFailed();
		}

		protected void onExternalLoadSuccess(NTexture texture)
		{
			_image.texture = texture;
		}

		protected void onExternalLoadFailed()
		{
			_image.texture = null;
		}
	}

	public class Image
	{
		public NTexture texture;
		public Vector2 scale = Vector2.one;
		public Color color = Color.white;
	}

	public class NTexture
	{
		Texture _nativeTexture;
		Rect _uvRect;
		public Color stuffColor = Color.white;
		public string shader;
		public Texture maskTexture;
		public Vector2 maskUVOffst;

		public NTexture(Texture texture)
			: this(texture, new Rect(0, 0, texture != null ? texture.width : 0, texture != null ? texture.height : 0), 1, 1)
		{
		}

		/// <summary>A region of a texture, scaled by xScale, yScale.</summary>
		public NTexture(Texture texture, Rect region, float xScale, float yScale)
		{
			_nativeTexture = texture;
			float tw = texture != null && texture.width > 0 ? texture.width : 1;
			float th = texture != null && texture.height > 0 ? texture.height : 1;
			_uvRect = new Rect(region.x / tw, region.y / th, region.width / tw, region.height / th);
		}

		public Texture nativeTexture
		{
			get { return _nativeTexture; }
		}

		public Rect uvRect
		{
			get { return _uvRect; }
			set { _uvRect = value; }
		}
	}
}
