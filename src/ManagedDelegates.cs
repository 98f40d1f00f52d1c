/*
 * Callback type for finished-track notices that carry one raw native pointer.
 */
using System;

internal delegate void OnTrackDoneDelegate(IntPtr p);
