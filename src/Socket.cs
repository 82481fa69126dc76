using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A snap point on a building piece. It remembers the pieces that occupy it; the optional
/// off-mesh link lets agents walk through it (a doorway) while nothing blocks it.
/// </summary>
public class Socket : MonoBehaviour
{
    public List<BuildingPiece> m_OccupiedPieces = new List<BuildingPiece>();
    public OffMeshLink M_OffMeshLink;

    public bool IsFree => m_OccupiedPieces.Count == 0;

    public void OccupySpaces(BuildingPiece piece)
    {
        if (piece && !m_OccupiedPieces.Contains(piece))
            m_OccupiedPieces.Add(piece);
    }

    /// <summary>
    /// True when a piece other than the given one occupies this socket.
    /// </summary>
    public bool HaveBlockOne(BuildingPiece piece)
    {
        foreach (var occupied in m_OccupiedPieces)
        {
            if (occupied && occupied != piece)
                return true;
        }
        return false;
    }
}
