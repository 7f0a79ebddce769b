/*
 * Draws a wire cylinder using only Gizmos.DrawLine: two 16-segment rings joined by four lengthwise
 * lines.
 */
using UnityEngine;

// Gizmo shapes that Gizmos lacks
public static class GizmosExtra
{
	// A wire cylinder centered on position, its axis along axis
	public static void DrawWireCylinder(Vector3 position, Vector3 axis, float radius, float height)
	{
		const int segments = 16;
		axis = axis.normalized;
		// Crossing a near-vertical axis with up gives almost nothing, so right is used once
		// |axis.y| reaches 0.9.
		Vector3 side = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.right).normalized * radius;
		Vector3 bottom = position - axis * height * 0.5f;
		Vector3 top = position + axis * height * 0.5f;

		for (int i = 0; i < segments; i++)
		{
			Vector3 a = Quaternion.AngleAxis(360f * i / segments, axis) * side;
			Vector3 b = Quaternion.AngleAxis(360f * (i + 1) / segments, axis) * side;
			Gizmos.DrawLine(bottom + a, bottom + b);
			Gizmos.DrawLine(top + a, top + b);
			if (i % 4 == 0)
				Gizmos.DrawLine(bottom + a, top + a);
		}
	}
}
