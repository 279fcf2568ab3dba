// Stand-in for iTween (the tweening library): MoveTo puts the object at its end position at once; looping and
// timing are not run.
using System;
using System.Collections;
using UnityEngine;

public class iTween
{
	public enum LoopType { none, pingPong }

	// Reads "position" or "x"/"y"/"z" (world space, as iTween does unless "islocal" is set).
	public static void MoveTo(GameObject target, Hashtable args)
	{
		bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
		Vector3 p = args.ContainsKey("position") ? (Vector3)args["position"] : local ? target.transform.localPosition : target.transform.position;
		if (args.ContainsKey("x")) p.x = Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y")) p.y = Convert.ToSingle(args["y"]);
		if (args.ContainsKey("z")) p.z = Convert.ToSingle(args["z"]);
		if (local) target.transform.localPosition = p; else target.transform.position = p;
	}
}
