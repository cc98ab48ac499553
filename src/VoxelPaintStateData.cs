/*
 * Holds the voxel painting progress under the state name VoxelPaintState. It keeps counters, a
 * paint level with its maximum, a per-name int map, and lists of item and collection names grouped
 * by status.
 */
using TabTale;
using System.Collections.Generic;
using UnityEngine;

public class VoxelPaintStateData : IStateData
{
	public int curFinishedCount = 0;
	public int curEnterSceneCount = 0;
	public List<string> haveOperationFileList = new List<string>();
	public List<string> paintedEverList = new List<string>();
	public List<string> finishedItemList = new List<string>();

	public int curPaintLevel = 1;
	public int levelMaxCount = 2;

	public Dictionary<string, int> operationTimeDic = new Dictionary<string, int>();
	public List<string> free2lockPaintedList = new List<string>();

	public List<string> finishedCollectionList = new List<string>();
	public List<string> paintedCollectionList = new List<string>();
	public List<string> curNewCollectionList = new List<string>();
	public List<string> preNewCollectionList = new List<string>();
	public List<string> rvUnlockList = new List<string>();

	public string GetStateName()
	{
		// Fixed name returned by every instance, whatever its contents.
		return "VoxelPaintState";
	}

	public override string ToString()
	{
		// Both string methods return an empty string and include none of the fields.
		string result = string.Empty;
		return result;
	}

	public string ToLogString()
	{
		string result = string.Empty;
		
		return result;
	}

	public TabTale.IStateData Clone()
	{
		// Returns a new instance with default values; none of this object's counters, lists or map
		// entries are copied into it.
		VoxelPaintStateData clonedPaintData = new VoxelPaintStateData();
		return clonedPaintData;
	}
}
