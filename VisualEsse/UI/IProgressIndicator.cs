/*
 * Describes a progress reporter: a caption for the current action, maximum and current positions,
 * a step size and a step operation.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind;
using WorldWind.Widgets;


namespace VisualEsse.UI
{
	public interface IProgressIndicator
	{
		string Action
		{
			set;
			get;
		}
		
		int Maximum
		{
			get;
			set;
		}

		int Current
		{
			get;
			set;
		}

		int Step
		{
			set;
			get;
		}

		void PerformStep();
	}
}
