/*
 * Base for game states: Enter and Exit are overridable no-ops, and Complete raises OnComplete only
 * when handlers are subscribed.
 */
using UnityEngine;

public class MainState : MonoBehaviour
{
	public virtual void Enter()
	{
	}

	public virtual void Complete()
	{
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	public virtual void Exit()
	{
	}

	public event OnCompleteEvent OnComplete;

	public delegate void OnCompleteEvent();
}
