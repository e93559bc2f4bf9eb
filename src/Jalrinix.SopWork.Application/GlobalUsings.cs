global using WorkTaskResultStatus = Jalrinix.SopWork.WorkResults.WorkResultStatus;
