/*
 * A countdown block. setBlockModel loads the step count, and each finished grid-modifying move
 * made while the game result is still unknown lowers it by one. Once the count reaches zero or
 * less, the block raises explodedEvent on that move and on every later qualifying move.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;

public class TNTBlock : Block
{
	public event Action<TNTBlock> TntCounterChanged;

	public int Step
	{
		get
		{
			return this._step;
		}
		set
		{
			this._step = value;
			// Every change to Step, including the starting value set from the model, is reported
			// to counter listeners.
			if (this.TntCounterChanged == null)
			{
				return;
			}
			this.TntCounterChanged(this);
		}
	}

	public override void setBlockModel(BlockModel blockModel)
	{
		base.setBlockModel(blockModel);
		this._tntBlockModel = (TntBlockModel)blockModel;
		this.Step = this._tntBlockModel.StepCount;
	}

	public void AddTntStep(int count)
	{
		this.Step += count;
	}

	public AbstractInGameCycleController _inGameCycleController
	{
		get
		{
			// Looks up the scene controller as a ShuffleInGameCycleController; a controller of any
			// other type yields null.
			return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this._inGameCycleController.FinishStepEvent += this.OnFinishStepEvent;
	}

	protected override void OnDisable()
	{
		if (this._inGameCycleController != null)
		{
			this._inGameCycleController.FinishStepEvent -= this.OnFinishStepEvent;
		}
		base.OnDisable();
	}

	protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
	{
		if (this._inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown || intervention != AbstractInGameCycleController.UserIntervention.gridModification)
		{
			return;
		}
		// With StepCount 3, the third qualifying move brings Step to 0 and fires explodedEvent.
		this.Step--;
		if (this.Step <= 0)
		{
			this.OnExplosion();
		}
	}

	private void OnExplosion()
	{
		if (this.explodedEvent == null)
		{
			return;
		}
		this.explodedEvent(this);
	}

	public Action<TNTBlock> explodedEvent;

	private TntBlockModel _tntBlockModel;

	private int _step;
}
