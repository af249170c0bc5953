/*
 * Full-screen fog post effect that redraws each rendered frame through EffectMaterial. OnEnable
 * has to run first, because it caches the camera and switches on its depth texture. OnRenderImage
 * then passes the fog colour and the reveal camera's orthographic size to the material every
 * frame. RaycastCornerBlit draws a screen quad that carries one far-plane view ray at each corner,
 * so the shader gets an interpolated ray for every pixel.
 */
using UnityEngine;

public class FogOfWar : MonoBehaviour
{
    public Color colour;
    public Camera orthoRevealCamera;
    private Camera _camera;

	public Material EffectMaterial;

    void OnEnable()
    {
        _camera = GetComponent<Camera>();
        // Makes the camera render a depth texture, which the effect shader can sample together
        // with the corner rays.
        _camera.depthTextureMode = DepthTextureMode.Depth;
    }

	void OnRenderImage(RenderTexture src, RenderTexture dst)
	{
        EffectMaterial.SetColor("_FogColour", colour);
        EffectMaterial.SetFloat("_OrthoCameraSize", orthoRevealCamera.orthographicSize);

        // Call the blit function. All we do is pass the shaded material with the proper position.. everything
        // else happens in the shader
        RaycastCornerBlit(src, dst, EffectMaterial);
	}

	void RaycastCornerBlit(RenderTexture source, RenderTexture dest, Material mat)
    {
        // Compute Frustum Corners
        float camFar = _camera.farClipPlane;
        float camFov = _camera.fieldOfView;
        float camAspect = _camera.aspect;

        float fovWHalf = camFov * 0.5f;

        // Half-extents of the view frustum one unit in front of the camera, sized from the
        // vertical field of view and the aspect ratio.
        Vector3 toRight = _camera.transform.right * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
        Vector3 toTop = _camera.transform.up * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

        Vector3 topLeft = (_camera.transform.forward - toRight + toTop);
        // All four corner vectors have the same length, so one scale serves for every corner.
        // Example: fov 60 and aspect 1 give tan(30°)≈0.577 and a length of √(1+0.333+0.333)≈1.29.
        // With far 100 the scale is 129, and each ray reaches the far plane at depth 100.
        float camScale = topLeft.magnitude * camFar;

        topLeft.Normalize();
        topLeft *= camScale;

        Vector3 topRight = (_camera.transform.forward + toRight + toTop);
        topRight.Normalize();
        topRight *= camScale;

        Vector3 bottomRight = (_camera.transform.forward + toRight - toTop);
        bottomRight.Normalize();
        bottomRight *= camScale;

        Vector3 bottomLeft = (_camera.transform.forward - toRight - toTop);
        bottomLeft.Normalize();
        bottomLeft *= camScale;

        // Sets dest as the render target before the GL quad is drawn.
        RenderTexture.active = dest;

        mat.SetTexture("_MainTex", source);

        GL.PushMatrix();
        GL.LoadOrtho(); // Note: z value of vertices don't make a difference because we are using ortho projection

        mat.SetPass(0);

        GL.Begin(GL.QUADS);

        // Texture coordinate 0 holds the screen UV and coordinate 1 holds that corner's ray. The
        // four vertices run counter-clockwise from bottom-left, so each ray lines up with its
        // screen corner.
        GL.MultiTexCoord2(0, 0.0f, 0.0f);
        GL.MultiTexCoord(1, bottomLeft);
        GL.Vertex3(0.0f, 0.0f, 0.0f);

        GL.MultiTexCoord2(0, 1.0f, 0.0f);
        GL.MultiTexCoord(1, bottomRight);
        GL.Vertex3(1.0f, 0.0f, 0.0f);

        GL.MultiTexCoord2(0, 1.0f, 1.0f);
        GL.MultiTexCoord(1, topRight);
        GL.Vertex3(1.0f, 1.0f, 0.0f);

        GL.MultiTexCoord2(0, 0.0f, 1.0f);
        GL.MultiTexCoord(1, topLeft);
        GL.Vertex3(0.0f, 1.0f, 0.0f);

        GL.End();
        GL.PopMatrix();
    }
}
