/*
 * Handles a networked door or window that opens toward either side, depending on where the opener
 * faces. Interact works out on the local client which side the player faces and asks the state
 * authority to toggle Opening. The change callback then plays the matching open or close animation
 * and sound on every peer and switches the attached off-mesh links. ForwardOpening records the
 * side the door was opened toward so closing plays the matching clip, and GetDoorData and
 * LoadDoorData copy the three networked flags for saving.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Scripting;

public class Door : NetworkBehaviour
{
	public bool IsWindow;

	public Animation _animation;

	public string ForwardOpenClipName;

	public string ForwardCloseClipName;

	public string BackOpenClipName;

	public string BackCloseClipName;

	public AudioClip OpenClip;

	public AudioClip CloseClip;

	public Transform Forward;

	[SerializeField]
	private Interaction interaction;

	private BuildingPiece buildingPiece;

	[Networked(OnChanged = "OnOpeningChanged")]
	public bool Opening { get; set; }

	[Networked]
	public bool FaceForward { get; set; }

	[Networked]
	public bool ForwardOpening { get; set; }

	public List<Socket> offMeshLinks = new List<Socket>();

	private DoorData M_DoorData = new DoorData();

	[SerializeField]
	private DoorIndicator _indicator => interaction.InteractionIndicator as DoorIndicator;

	public override void Spawned()
	{
		buildingPiece = GetComponent<BuildingPiece>();
		if (base.Object.HasStateAuthority)
		{
			Opening = false;
		}
	}

	public void Interact()
	{
		// Sends 0 when the player faces along Forward and 1 otherwise.
		RPC_Interact(!Opening, IsForward() ? 0 : 1);
	}

	[Rpc(RpcSources.All, RpcTargets.StateAuthority)]
	public void RPC_Interact(bool isOpen, int isForward)
	{
		// Set before Opening so the change callback reads the side of this request.
		FaceForward = isForward == 0;
		Opening = isOpen;
	}

	[Preserve]
	private static void OnOpeningChanged(Changed<Door> changed)
	{
		Debug.Log("IsForward " + changed.Behaviour.IsForward());
		if (changed.Behaviour.Opening)
		{
			if (changed.Behaviour.FaceForward)
			{
				changed.Behaviour._animation.Play(changed.Behaviour.ForwardOpenClipName);
				// Only the authority writes ForwardOpening, and other peers receive it through the
				// network.
				if (changed.Behaviour.Object.HasStateAuthority)
				{
					changed.Behaviour.ForwardOpening = true;
				}
			}
			else
			{
				changed.Behaviour._animation.Play(changed.Behaviour.BackOpenClipName);
				if (changed.Behaviour.Object.HasStateAuthority)
				{
					changed.Behaviour.ForwardOpening = false;
				}
			}
			PlayAudioAtPos.PlayClipAt(changed.Behaviour.OpenClip, changed.Behaviour.transform.position);
			for (int i = 0; i < changed.Behaviour.offMeshLinks.Count; i++)
			{
				// A link is enabled unless its socket's HaveBlockOne check against this piece
				// returns true.
				if (!changed.Behaviour.offMeshLinks[i].HaveBlockOne(changed.Behaviour.buildingPiece))
				{
					changed.Behaviour.offMeshLinks[i].M_OffMeshLink.enabled = true;
				}
			}
		}
		else
		{
			// Uses the side stored at opening rather than the closer's side, so a door opened
			// forward always plays the forward close clip.
			if (changed.Behaviour.ForwardOpening)
			{
				changed.Behaviour._animation.Play(changed.Behaviour.ForwardCloseClipName);
			}
			else
			{
				changed.Behaviour._animation.Play(changed.Behaviour.BackCloseClipName);
			}
			PlayAudioAtPos.PlayClipAt(changed.Behaviour.CloseClip, changed.Behaviour.transform.position);
			for (int j = 0; j < changed.Behaviour.offMeshLinks.Count; j++)
			{
				changed.Behaviour.offMeshLinks[j].M_OffMeshLink.enabled = false;
			}
		}
		changed.Behaviour.interaction.RefreshDisplay();
	}

	public bool IsForward()
	{
		// Angles under 90 degrees mean the player looks roughly the same way as Forward: 30 counts
		// as forward and 120 as back.
		if (Vector3.Angle(FPSPlayer.code.transform.forward, Forward.forward) < 90f)
		{
			return true;
		}
		return false;
	}

	public DoorData GetDoorData(int _BuildingID)
	{
		// Refills one shared DoorData object, so each call overwrites the data from the last one.
		M_DoorData.SetDoorData(_BuildingID, this);
		return M_DoorData;
	}

	public void LoadDoorData(DoorData doorData)
	{
		Opening = doorData.Opening;
		FaceForward = doorData.FaceForward;
		ForwardOpening = doorData.ForwardOpening;
	}
}
