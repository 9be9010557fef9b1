/*
 * Holds the current panel number as an observable integer.
 */
using System;
using UnityEngine;
using UniRx;

[Serializable]
public class TopModel
{
	public IntReactiveProperty PanelNumber = new IntReactiveProperty();
}
