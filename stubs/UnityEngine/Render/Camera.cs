// Stand-in for UnityEngine.Camera (engine stand-in): holds the camera settings and does the real projection
// (perspective and orthographic) between world, viewport and screen space from its Transform's world position
// and rotation and the screen size (or its target texture's size). It renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] private float m_FieldOfView = 60f;
		[SerializeField] private bool m_Orthographic;
		[SerializeField] private float m_OrthographicSize = 5f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_FarClipPlane = 1000f;
		[SerializeField] private float m_Depth;
		[SerializeField] private int m_CullingMask = -1;
		[SerializeField] private Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] private RenderTexture m_TargetTexture;
		private float m_Aspect = -1f;
		private Shader m_ReplacementShader;
		private string m_ReplacementTag;

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera[] cameras = allCameras;
				foreach (Camera cam in cameras)
				{
					if (cam.gameObject.CompareTag("MainCamera"))
						return cam;
				}
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		/// <summary>The enabled cameras on active GameObjects.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> result = new List<Camera>();
				foreach (Camera cam in FindObjectsOfType<Camera>())
				{
					if (cam.enabled)
						result.Add(cam);
				}
				return result.ToArray();
			}
		}

		public float fieldOfView
		{
			get { return m_FieldOfView; }
			set { m_FieldOfView = value; }
		}

		public bool orthographic
		{
			get { return m_Orthographic; }
			set { m_Orthographic = value; }
		}

		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		public float nearClipPlane
		{
			get { return m_NearClipPlane; }
			set { m_NearClipPlane = value; }
		}

		public float farClipPlane
		{
			get { return m_FarClipPlane; }
			set { m_FarClipPlane = value; }
		}

		public float depth
		{
			get { return m_Depth; }
			set { m_Depth = value; }
		}

		public int cullingMask
		{
			get { return m_CullingMask; }
			set { m_CullingMask = value; }
		}

		public RenderTexture targetTexture
		{
			get { return m_TargetTexture; }
			set { m_TargetTexture = value; }
		}

		/// <summary>Width over height of the pixel rect, unless set explicitly.</summary>
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
					return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		/// <summary>The normalized viewport rect (0..1 of the target).</summary>
		public Rect rect
		{
			get { return m_NormalizedViewPortRect; }
			set { m_NormalizedViewPortRect = value; }
		}

		/// <summary>The part of the screen (or of the target texture) the camera draws to, in pixels.</summary>
		public Rect pixelRect
		{
			get
			{
				float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
				float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
				Rect r = m_NormalizedViewPortRect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public void SetReplacementShader(Shader shader, string replacementTag)
		{
			m_ReplacementShader = shader;
			m_ReplacementTag = replacementTag;
		}

		/// <summary>Draws nothing: the stand-in has no renderer.</summary>
		public void Render()
		{
		}

		// Half the height and width of the view at the given distance in front of the camera.
		private void HalfExtentsAt(float distance, out float halfWidth, out float halfHeight)
		{
			if (m_Orthographic)
				halfHeight = m_OrthographicSize;
			else
				halfHeight = (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f) * distance;
			halfWidth = halfHeight * aspect;
		}

		/// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera in world units.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfWidth, halfHeight;
			HalfExtentsAt(local.z, out halfWidth, out halfHeight);
			if (halfWidth == 0f || halfHeight == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfWidth, halfHeight;
			HalfExtentsAt(position.z, out halfWidth, out halfHeight);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		/// <summary>x and y in pixels from the bottom left of the screen, z the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		private Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		private Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}

		/// <summary>The ray from the near plane through the viewport point (along the view direction when orthographic).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Transform t = transform;
			Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			if (m_Orthographic)
				return new Ray(onNear, t.rotation * Vector3.forward);
			Vector3 onFar = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
			Vector3 eye = t.position;
			return new Ray(onNear, onFar - eye);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}
