/*
 * Store front view whose Start is empty, so all behavior comes from StoreFrontView.
 */
using UnityEngine;

public class DVStoreFrontView : StoreFrontView {

	void Start () {
	
	}

}
