// Stand-in for Jalrinix.AbpFlowable: DTOs exchanged with the Flowable BPM server
namespace Jalrinix.AbpFlowable.Dtos;

public enum WorkFlowDefinitionType
{
    TaskResult
}

public class BusinessDTO
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string DataType { get; set; }
    public string BusinessKey { get; set; }
    public string WorkFlowGroupName { get; set; }
    public WorkFlowDefinitionType WorkFlowDefinitionType { get; set; }
    public string Data { get; set; }
    public string ApplicationName { get; set; }
    public string? ApiName { get; set; }
    public string? ProcessInstanceId { get; set; }
    public Dictionary<string, string> Variables { get; set; } = [];
}

public class FlowableResult<T>
{
    public int Code { get; set; }
    public string Message { get; set; }
    public T Data { get; set; }
}

public class ProcessInstanceDto
{
    public string ProcessInstanceId { get; set; }
    public string WorkFlowGroupName { get; set; }
}

public class ProcessCallbackRequestDto
{
    public string? BusinessId { get; set; }
    public string? EndEventName { get; set; }
}
