/*
 * Relays animation events to another GameObject: each public method calls SendMessage on target
 * with its own name and, where it takes one, the same string or int argument. Animation events
 * only reach scripts on the Animator's own GameObject, so this component sits there and forwards
 * them.
 */
using UnityEngine;

public class AnimationEventProxy : MonoBehaviour {
	
	/// <summary>
	/// Receiver of every forwarded call. It must be assigned, since each method dereferences it,
	/// and with default SendMessage options a receiver without the named method is reported as an
	/// error.
	/// </summary>
	public GameObject target;
	
	// for elements
	public void DoComplete() {
		target.SendMessage ("DoComplete");
	}
	
	public void Play( string arg ) {
		target.SendMessage ("Play", arg);
	}
	
	public void DestroySelf() {
		target.SendMessage("DestroySelf");
	}
	
	public void DestroyPrefab() {
		target.SendMessage("DestroyPrefab");
	}

    public void setSortingLayer( string arg ) {
        target.SendMessage("setSortingLayer", arg);
    }
    
    public void setDefaultSortingLayer() {
        target.SendMessage("setDefaultSortingLayer");
    }
    
    /// <summary>
    /// SendMessage matches names case-sensitively, so destroySelf and DestroySelf, like Destroy and
    /// destroy, reach different methods on target.
    /// </summary>
    public void destroySelf() {
        target.SendMessage("destroySelf");
    }
    
    public void fly() {
        target.SendMessage("fly");
    }

    public void PlaySoundEvent(string arg) {
        target.SendMessage("PlaySoundEvent", arg);
    }
    
     public void ApplyDamage() {
        target.SendMessage("ApplyDamage");
    }
     
     public void DestroyBlock() {
        target.SendMessage("DestroyBlock");
    }
     
     public void StartVacuum() {
        target.SendMessage("StartVacuum");
    }
     
     public void DamageAllAround() {
        target.SendMessage("DamageAllAround");
    }
     
     public void OnWaitForCollapseFinish() {
        target.SendMessage("OnWaitForCollapseFinish");
    }
     
     public void destroy() {
        target.SendMessage("destroy");
    }
     
     public void _destroySelfImmediate() {
        target.SendMessage("_destroySelfImmediate");
    }
     
     public void playSound(string arg) {
        target.SendMessage("playSound", arg);
    }

     public void LoadScene()
     {
         target.SendMessage("LoadScene");
     }

     public void Destroy()
     {
         target.SendMessage("Destroy");
     }

     public void OnAppAnimComplete()
     {
         target.SendMessage("OnAppAnimComplete");
     }

     public void OnDisappAnimComplete()
     {
         target.SendMessage("OnDisappAnimComplete");
     }

     /// <summary>
     /// The int is boxed and passed as the message argument, so the receiver's StartFly must accept
     /// an int.
     /// </summary>
     public void StartFly(int arg)
     {
         target.SendMessage("StartFly", arg);
     }

     public void OnArrowReady()
     {
         target.SendMessage("OnArrowReady");
     }

     public void OnAnimationEnd()
     {
         target.SendMessage("OnAnimationEnd");
     }

     public void DoCalls()
     {
         target.SendMessage("DoCalls");
     }
}
