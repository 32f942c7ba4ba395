/*
 * Holds one AssetBundle and a timestamp, both exposed through plain get/set properties with no
 * checks or side effects.
 */
using UnityEngine;
using System;

public class AssetBundleMgr {
	AssetBundle managedbundle = new AssetBundle();
	public AssetBundleMgr() {
	}

	System.DateTime timeaccess;
	public AssetBundle assbundle {
		get {
			return managedbundle;
		}
		set {
			managedbundle = value;
		}
	}
	public System.DateTime timeofaccess {
		get {
			return timeaccess;
		}
		set {
			timeaccess = value;
		}
	}
}
