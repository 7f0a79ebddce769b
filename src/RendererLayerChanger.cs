using UnityEngine;

// Moves the objects of its renderers onto another layer (e.g. for conversation cameras), and back
public class RendererLayerChanger : MonoBehaviour
{
	private Renderer[] renderers;
	private int[] originalLayers;

	void Awake()
	{
		renderers = GetComponentsInChildren<Renderer>(true);
		originalLayers = new int[renderers.Length];

		for (int i = 0; i < renderers.Length; i++)
		{
			originalLayers[i] = renderers[i].gameObject.layer;
		}
	}

	public void ChangeLayers(int layer)
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] != null)
				renderers[i].gameObject.layer = layer;
		}
	}

	public void ResetLayers()
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] != null)
				renderers[i].gameObject.layer = originalLayers[i];
		}
	}
}
