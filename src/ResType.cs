/*
 * Six resource kinds, Model, Mat, Tex, Action, Fx and Sound, valued 0 to 5.
 */
using System;

public enum ResType
{
	Model,
	Mat,
	Tex,
	Action,
	Fx,
	Sound
}
