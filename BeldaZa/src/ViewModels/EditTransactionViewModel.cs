/*
 * Holds transaction edit options: KeepDate and KeepComment default to true, Date starts at today,
 * and a null Comment is stored as an empty string.
 */
using System;
using LorsaRix.MelveRio;
using AlviMex;
using MsgBox = LorsaRix.MelveRio.Alerts;

namespace BeldaZa.ViewModels
{
	class EditTransactionViewModel : ViewModelBase
	{
		public bool KeepDate { get => Get(true); set => Set(value); }
		public bool KeepComment { get => Get(true); set => Set(value); }
		public DateTime Date { get => Get(DateTime.Today); set => Set(value); }
		public string Comment { get => Get(""); set => Set(value ?? ""); }
	}
}
