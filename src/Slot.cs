/*
 * Models a crafting slot whose job is started, finished and cleared from outside, while a
 * scheduler tick marks it done locally once its completion time has passed. BeginCrafting fills
 * the job fields; on a predicted start it also sets a waiting flag that blocks completion and
 * changes how the gem cost is timed. FinishCrafting zeroes the remaining time and the pause, and
 * EndCrafting clears the job. Init and Shutdown register and unregister the tick and must be
 * called in pairs. FusionItem is one uid-and-quality entry in a slot's fusion list.
 */
using UnityEngine;
using System;


namespace Bellanor
{
	
	
	[NetworkObjectMetaData]
	public class FusionItem : NetworkObject
	{
		[NetworkObjectAttributeAlias("u")]
        public string Uid;

		[NetworkObjectAttributeAlias("q")]
		public long Quality;
	}

	[NetworkObjectMetaData]
	public class Slot : NetworkObject
	{
		public const string ITEM 			= "item";
		public const string MODULE 			= "module";
		public const string FUSION 			= "fusion";
		public const string ITEM_REFINEMENT = "item_refinement";

		[NetworkObjectAttributeAlias("index")]
		public long Index;
		[NetworkObjectAttributeAlias("uid")]
		public Field<string> Uid;                           //Holds data definition uid

		[NetworkObjectAttributeAlias("type")]
		public Field<string> Type;
		[NetworkObjectAttributeAlias("quality")]
		public Field<long> Quality;		
		[NetworkObjectAttributeAlias("locked")]
		public Field<bool>   Locked;
		[NetworkObjectAttributeAlias("premium")]
		public Field<bool> Premium;
		
		// The upgrade context popup was shown for this slot in this session.
		public bool hasSeenContextPopup;
		
		[NetworkObjectAttributeAlias("auto")]
		public Field<bool> Auto;
		[NetworkObjectAttributeAlias("uAuto")]
		public Field<bool> UsingAuto;
		[NetworkObjectAttributeAlias("begin")]
		public Field<long> Begin;
		[NetworkObjectAttributeAlias("end")]
		public Field<long> End;
		[NetworkObjectAttributeAlias("pausedAt")]
		public Field<long> PausedAt;
		
        [NetworkObjectAttributeAlias("secondsCompletedIn")]
        public FieldTime LocalCompleteAt;
		
		[NetworkObjectAttributeAlias("fItems")]
		public FieldList<FusionItem> FusionItems;

        /// <summary>
        /// Done has no alias, so it is set locally by UpdateSlot and reset by BeginCrafting and
        /// EndCrafting.
        /// </summary>
        public Field<bool> Done;

        bool _isWaitingForServer;

        public void Init()
        {
            Game.instance.gameScheduler.RegisterUpdate(this.UpdateSlot, Scheduler.Priority.Ui);
        }

        public void Shutdown()
        {
            Game.instance.gameScheduler.UnregisterUpdate(this.UpdateSlot);
        }

        private void UpdateSlot()
        {
            // Completes only once. It requires that no predicted start is still waiting, the local
            // completion time has been reached, the job is not paused, and a job type is set. An
            // ended slot has a null Type and is skipped.
            if(!Done && !_isWaitingForServer && LocalCompleteAt.Get() <= DateTime.Now && PausedAt == 0 && !string.IsNullOrEmpty(Type.value))
            {
                callbackContext.BeginUpdate();
                Done.Set(true);
                UsingAuto.Set(false);
                callbackContext.EndUpdate();

                // Only item and module jobs play the completion sound, and only while the workshop
                // layout is ready; fusion and refinement jobs finish silently.
                if( Game.instance.views.IsInReadyLayout<LayoutWorkshop>() )
                {
                    if (string.Equals( this.Type, ITEM ))
                    {
                        Game.instance.soundManager.PlaySound(eSoundId.eSFX_CraftingComplete);
                    }
                    else if (string.Equals(this.Type, MODULE))
                    {
                        Game.instance.soundManager.PlaySound(eSoundId.eSFX_CraftingComplete);
                    }
                }
            }
        }

		public bool IsAuto
		{
			get
			{
				return (Auto || UsingAuto);
			}
		}
		
        public bool isWaitingForServer
        {
            get { return _isWaitingForServer;  }
        }

		public void BeginCrafting(string craftType, string craftUid, long begin, long end, long secondsCompletedIn, bool predicted = false)
		{
			callbackContext.BeginUpdate();
			
				Uid.value                    = craftUid;
				this.Type.value              = craftType;
				this.Begin.value             = begin;
				this.End.value               = end;
                this.PausedAt.value          = 0;
				this.Done.value              = false;
				FusionItems.Clear();

                LocalCompleteAt.Set(secondsCompletedIn);
			
       		
			// Start sounds play only for predicted starts, with a different sound for modules.
			if (predicted)
			{
				// play sound effect that starts crafting things
				if (String.Equals(Type, ITEM))
				{
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_CraftingStart);
				}
				else if (String.Equals(Type, FUSION)) 
				{
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_CraftingStart);
				}
				else if (String.Equals(Type, MODULE)) 
				{
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_ModuleStart);
				}
			}

            // Any call with predicted false clears the waiting flag, which lets UpdateSlot
            // complete the job and makes instantGemCost use the local completion time.
            _isWaitingForServer = predicted;
            
            callbackContext.EndUpdate();
		}
		
		
		
		public void FinishCrafting()
		{
			callbackContext.BeginUpdate();
				// Clearing both values satisfies UpdateSlot's time and pause conditions on its
				// next tick.
				LocalCompleteAt.Set(0);
				this.PausedAt.Set(0);
			callbackContext.EndUpdate();
		}
		
		public void CancelCrafting()
		{
			EndCrafting();
		}	
	 
		public void EndCrafting()
		{
			callbackContext.BeginUpdate();
				Uid.value           = null;
				this.Begin.value    = 0;
				this.End.value      = 0;
				this.PausedAt.value = 0;
				this.Done.value     = false;
				FusionItems.Clear();
				
				// Type is cleared last, through Set, after the other fields. EndCrafting leaves
				// LocalCompleteAt and UsingAuto as they were.
				this.Type.Set(null);
			callbackContext.EndUpdate();
        }
		
		public Int64 instantGemCost
		{
			get
			{			
				TimeSpan ts;

				// A paused slot is priced on End minus PausedAt in milliseconds. While a
				// prediction waits, End itself is read as a duration, so an End of 60000 is priced
				// as 60 s.
				if ((Int64) PausedAt > 0)
					ts = TimeSpan.FromMilliseconds((Int64) End - (Int64) PausedAt);
                else if (!_isWaitingForServer)
                    ts = LocalCompleteAt.Get() - DateTime.Now;
                else
                {
                    // this is ugly just for allowing predicted time 
                    ts = TimeSpan.FromMilliseconds((Int64)End);
                }

                double cost = Utils.applySegmentedCurve(Game.instance.data.craftingCurves, ((Int64) Math.Ceiling(ts.TotalSeconds)));
				
				return (long)Math.Ceiling(cost);
			}			
		}
	}
}
