/*
 * Unity component whose only data is a public list of CHILDREN_MAP entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class TILE_CONTAINER : MonoBehaviour
{
    /// <summary>
    /// Initialized empty so the list exists before anything adds entries.
    /// </summary>
    public List<CHILDREN_MAP> Tile = new List<CHILDREN_MAP>();
}
