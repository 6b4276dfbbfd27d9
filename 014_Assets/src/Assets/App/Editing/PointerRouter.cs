using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public static class PointerRouter
{
	/// Higher wins; Ui suppresses everything (typing in a field never picks or twirls).
	public enum Priority { Scene = 0, NavCube = 10, ColliderHandle = 20, ModalTool = 30, Ui = 40 }

	private class Claim
	{
		public object Key;
		public int Level;
		public Func<bool> Wants;
	}

	/// <summary>
	/// Registration order carries no priority; ClaimAllowed checks every claim.
	/// </summary>
	private static readonly List<Claim> _claims = new List<Claim>();

	/// Re-registering a key replaces its predicate.
	public static void Register(object key, Priority priority, Func<bool> wants)
	{
		if (key == null || wants == null) return;
		Unregister(key);
		_claims.Add(new Claim { Key = key, Level = (int)priority, Wants = wants });
	}

	public static void Unregister(object key)
	{
		// Walks backwards so RemoveAt doesn't skip entries; keys are compared by reference.
		for (int i = _claims.Count - 1; i >= 0; i--)
			if (_claims[i].Key == key) _claims.RemoveAt(i);
	}

	public static bool ClaimAllowed(Priority self)
	{
		int level = (int)self;
		// A pointer over UI or a widget blocks every claim below Ui, even if no claim has
		// refreshed yet this frame (registration order is not a contract).
		if (level < (int)Priority.Ui && OverUiOrWidget()) return false;
		for (int i = 0; i < _claims.Count; i++)
		{
			Claim c = _claims[i];
			// Only strictly higher levels block; claims at the same level never block each other,
			// and Ui is never blocked.
			if (c.Level > level && Wants(c)) return false;
		}
		return true;
	}
	public static bool ModalActive()
	{
		return MeasureTool.Active || PlayModeController.Active || ColliderHandleGizmo.Dragging;
	}
	public static bool OverUiOrWidget()
	{
		if (NavigationCube.PointerOverViewport()) return true;
		var es = EventSystem.current;
		return es != null && es.IsPointerOverGameObject();
	}

	public static bool TypingInField()
	{
		var es = EventSystem.current;
		var current = es != null ? es.currentSelectedGameObject : null;
		return current != null && current.GetComponent<TMP_InputField>() != null;
	}

	private static bool Wants(Claim c)
	{
		// A null or throwing predicate counts as not wanting the pointer.
		try { return c.Wants != null && c.Wants.Invoke(); }
		catch { return false; }
	}
}
