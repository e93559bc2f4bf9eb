// Stand-in for DataPipeline: description of an uploaded file
namespace DataPipeline.Application.Contracts.Common.Dtos;

public class CommonHdFileInfoDto
{
    public string BusinessId { get; set; }
    public string FileUploadId { get; set; }
    public string FileName { get; set; }
    public string FileExt { get; set; }
    public decimal SizeInKb { get; set; }
    public Guid? HistoryFileId { get; set; }
}
