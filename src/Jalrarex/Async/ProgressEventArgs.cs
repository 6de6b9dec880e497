/*
 * Event data carrying a single float progress value, fixed at construction.
 */
using System;


namespace Jalrarex.Async {

public class ProgressEventArgs : EventArgs {

private readonly float _progress;

public ProgressEventArgs(float progress) {
	this._progress = progress;
}

public float Progress => this._progress;

}

}
