using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug tool (the cheats window's "Fill memory"): while it exists it allocates and keeps another
/// block of memory every frame, to test the game under memory pressure.
/// </summary>
public class MemoryFiller : MonoBehaviour
{
	const int BlockSize = 1024 * 1024;

	List<byte[]> _blocks = new List<byte[]>();

	void Update()
	{
		byte[] block = new byte[BlockSize];
		for (int i = 0; i < block.Length; i += 4096)
			block[i] = 1;
		_blocks.Add(block);
		Debug.Log(string.Format("MemoryFiller: {0} MB allocated", _blocks.Count));
	}
}
