/*
 * Loads sprites, text assets and prefabs through LoadingReference, falls back to Resources under
 * the Textures folder, and applies sprites to materials. Asynchronous bundle loads are held as
 * LoadRequest objects in a queue that Update drains in insertion order. Each result is applied
 * once its AssetBundleRequest is done. The component survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor
{
	public class AssetManager : MonoBehaviour
	{
		private Queue<LoadRequest> loadRequests = new Queue<LoadRequest>();

		public static readonly string TextureInvisible = "invisible";
		public static readonly string TextureInvalid = "invisible";
		private static readonly string TexturePath = "Textures/";

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		private void Start()
		{
		}

		private void Update()
		{
			// A request that is not done yet blocks every request behind it until a later frame,
			// even ready ones; cancelled requests are dequeued without running Execute.
			while (loadRequests.Count != 0)
			{
				LoadRequest request = loadRequests.Peek();
				if (request.IsReady())
				{
					if (!request.IsCancelled)
					{
						request.Execute();
					}
					loadRequests.Dequeue();
				}
				else
				{
					return;
				}
			}
		}

		public Sprite GetTexture(string name)
		{
			return GetTexture(name, TextureInvalid);
		}

		/// <summary>
		/// Tries four sources in order: name through LoadingReference, defaultName through
		/// LoadingReference, then name and defaultName through Resources under Textures/. It
		/// returns null only if all four fail.
		/// </summary>
		public Sprite GetTexture(string name, string defaultName)
		{
			Sprite sprite = null;
			sprite = LoadAsset(name, typeof(Sprite)) as Sprite;
			if (sprite != null)
			{
				return sprite;
			}
			sprite = LoadAsset(defaultName, typeof(Sprite)) as Sprite;
			if (sprite != null)
			{
				return sprite;
			}
			sprite = Resources.Load<Sprite>(TexturePath + name);
			if (sprite != null)
			{
				return sprite;
			}
			return Resources.Load<Sprite>(TexturePath + defaultName);
		}

		/// <summary>
		/// Returns null when the reference is not valid; a valid reference is disposed after its
		/// asset is taken.
		/// </summary>
		private Object LoadAsset(string name, System.Type type)
		{
			LoadingReference reference = new LoadingReference();
			reference.LoadImmediate(name, type);
			if (reference.isValid)
			{
				Object asset = reference.asset;
				reference.Dispose();
				return asset;
			}
			return null;
		}

		public void SetTextureFromSprite(string name, Material matToChange)
		{
			Sprite sprite = null;
			sprite = LoadAsset(name, typeof(Sprite)) as Sprite;
			if (sprite == null)
			{
				sprite = Resources.Load<Sprite>(TexturePath + name);
			}
			SetTextureFromSprite(sprite, matToChange);
		}

		public void SetTextureFromSprite(Sprite s, Material matToChange)
		{
			if (s != null)
			{
				matToChange.mainTexture = s.texture;
				// Packed sprites share an atlas, so offset and scale pick out the sprite's
				// rectangle as fractions of the texture. For example, a rect at x 256 with width
				// 128 in a 1024-wide texture gives offset 0.25 and scale 0.125. Unpacked sprites
				// leave the material's existing offset and scale in place.
				if (s.packed)
				{
					matToChange.mainTextureOffset = new Vector2(s.textureRect.x / s.texture.width, s.textureRect.y / s.texture.height);
					matToChange.mainTextureScale = new Vector2(s.textureRect.width / s.texture.width, s.textureRect.height / s.texture.height);
				}
				return;
			}
			// A null sprite falls back to the invalid texture loaded from Resources.
			matToChange.mainTexture = Resources.Load<Sprite>(TexturePath + TextureInvalid).texture;
		}

		public Sprite GetInvalidTexture()
		{
			return GetTexture(TextureInvalid);
		}

		public Sprite GetInvisibleTexture()
		{
			return GetTexture(TextureInvisible);
		}

		public TextAsset LoadTextAsset(string name)
		{
			LoadingReference reference = new LoadingReference();
			reference.LoadImmediate(name, typeof(TextAsset));
			TextAsset textAsset = reference.asset as TextAsset;
			reference.Unload();
			return textAsset;
		}

		public GameObject LoadGameObject(string name)
		{
			return LoadAsset(name, typeof(GameObject)) as GameObject;
		}

		public GameObject CloneGameObject(string name)
		{
			GameObject prefab = LoadGameObject(name);
			if (prefab != null)
			{
				return Instantiate(prefab) as GameObject;
			}
			return null;
		}

		public T CloneGameObject<T>(string name) where T : Component
		{
			GameObject prefab = LoadGameObject(name);
			if (prefab != null)
			{
				// Returns null without instantiating when the prefab lacks a T component.
				T component = prefab.GetComponent<T>();
				if (component != null)
				{
					GameObject clone = Instantiate(prefab) as GameObject;
					return clone.GetComponent<T>();
				}
			}
			return null;
		}

		public abstract class LoadRequest
		{
			protected AssetBundleRequest _request;
			private bool _isCancelled;

			public abstract void Execute();

			public LoadRequest(AssetBundleRequest request)
			{
				_request = request;
			}

			public bool IsCancelled
			{
				get { return _isCancelled; }
			}

			public void Cancel()
			{
				_isCancelled = true;
			}

			/// <summary>
			/// Ready only means the bundle load finished; cancellation is checked separately by
			/// Update.
			/// </summary>
			public bool IsReady()
			{
				return _request.isDone;
			}
		}

		public class ImageLoadRequest : LoadRequest
		{
			protected Image _image;

			public ImageLoadRequest(AssetBundleRequest request, Image image) : base(request)
			{
				_image = image;
			}

			public override void Execute()
			{
				// The target Image may have been destroyed while the load was pending.
				if (!_image.IsDestroyed())
				{
					_image.sprite = _request.asset as Sprite;
				}
			}
		}
	}
}
