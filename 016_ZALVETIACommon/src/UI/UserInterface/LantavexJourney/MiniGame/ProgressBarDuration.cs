namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney.MiniGame
{ 
	/// <summary>
	/// Duration of hero progress bar filling.
	/// </summary>
	internal enum ProgressBarDuration
	{ 
		//First hero is Caeser, 4 sec to fill the progress bar
		FirstHeroProgressBarFillingDuration = 4000,
		//Second hero is potato, 2 sec to fill the progress bar
		SecondHeroProgressBarFillingDuration = 2000,
		//Third Hero is goose, 1.25 sec to fill the progress bar
		ThirdHeroProgressBarFillingDuration = 1250,
		//Fourth hero is salad , 0.625 sec to fill the progress bar
		FourthHeroProgressBarFillingDuration = 625,
		//Fifth Hero is Cheetah, 0.2 sec to fill the progress bar
		FifthHeroProgressBarFillingDuration = 200
	}
}
