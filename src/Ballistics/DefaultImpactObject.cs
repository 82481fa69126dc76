/*
 * Impact object that runs the base impact handling, parents itself to the hit transform so it
 * follows that object, and plays one randomly chosen hit sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ballistics
{
	public class DefaultImpactObject : ImpactObject
	{
		public  List<AudioClip> HitSounds;

		public AudioSource audiosource;

		public ParticleSystem particle;

		public override void Impact(SurfaceImpactInfo surfaceImpactInfo)
		{
			base.Impact(surfaceImpactInfo);
			
			this.transform.SetParent(surfaceImpactInfo.rayHit.transform);

			if(audiosource)
			{
				if (HitSounds.Count > 0)
				{
					// The integer Random.Range excludes its maximum, so the index stays within the
					// list.
					audiosource.PlayOneShot(HitSounds[UnityEngine.Random.Range(0, HitSounds.Count)]);
				}
			}
		}
	}
}
