/*
 * Snapshots a placed building piece into a plain record for saving. SetBuildingData copies the
 * piece's IDs, durability and saved transform, then rebuilds the socket occupancy map and the
 * wallpaper list from the piece's current sockets and wallpapers. Calling it again on the same
 * instance replaces the earlier snapshot instead of adding to it.
 */
using System.Collections.Generic;

public partial class BuildingData
{
    public int PieceID;//保存PieceID(对应面板上的ItemInfo信息，物品特殊属性）
    public int HolderID;
    public int PiecePrefabId;//Prefab的id(物体指标信息，如Durability es.)
    public float Durability;
    public UnityEngine.Vector3 WorldPos;
    public UnityEngine.Quaternion WorldRotation;
    
    /*锚定占有：Storage Sockets'Occupy*/
    public Dictionary<string,List<int>>
        SocketOccupyInfos=new Dictionary<string, List<int>>();
    private List<BuildingPiece> OccupiedPieces=new List<BuildingPiece>();
    
    /*墙纸占据：Inventory WallPapers*/
    public List<int> WallPapers = new List<int>();
    
    
    
    
    public void SetBuildingData(BuildingPiece _piece)
    {
        this.PieceID = _piece.PieceID;
        this.HolderID = _piece.Building.HolderID;
        this.Durability = _piece.Durability;
        
        // Pieces with an Item component store that item's ItemID; other pieces fall back to
        // BuildingID, so PiecePrefabId can hold either kind of ID.
        if (_piece.TryGetComponent<Item>(out Item _item))
        {
            this.PiecePrefabId = _item.ItemID;
        }
        else
        {
            this.PiecePrefabId = _piece.BuildingID;
        }

        this.WorldPos = _piece.SavePosition;
        this.WorldRotation = _piece.SaveRotation;
        
        SocketOccupyInfos.Clear();
        OccupiedPieces.Clear();
        
        for (int Idx = 0; Idx < _piece.Sockets.Count; Idx++)
        {
            OccupiedPieces = _piece.Sockets[Idx].m_OccupiedPieces;
            for (int index = 0; index < OccupiedPieces.Count; index++)
            {
                // Keys are socket names, so sockets that share a name merge into one list, and
                // each PieceID is kept only once: two sockets named Top holding piece 5, then
                // pieces 5 and 7, give Top mapped to 5 and 7.
                if (SocketOccupyInfos.ContainsKey(_piece.Sockets[Idx].name))
                {
                    if (!SocketOccupyInfos[_piece.Sockets[Idx].name].Contains(OccupiedPieces[index].PieceID))
                    {
                        SocketOccupyInfos[_piece.Sockets[Idx].name].Add(OccupiedPieces[index].PieceID);
                    }
                }
                else
                {
                    SocketOccupyInfos.Add(_piece.Sockets[Idx].name,new List<int>(){OccupiedPieces[index].PieceID});
                }
            }
        }
        
        WallPapers.Clear();
        for (int Idx = 0; Idx < _piece.WallPapers.Count; Idx++)
        {
            WallPapers.Add(_piece.WallPapers[Idx].PieceID);
        }
    }
}
