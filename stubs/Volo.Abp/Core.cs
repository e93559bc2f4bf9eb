// Stand-in for ABP Framework: core exceptions, remote service attribute and soft delete
namespace Volo.Abp;

public class AbpException : Exception
{
    public AbpException(string? message, Exception? innerException = null) : base(message, innerException) { }
}

public class BusinessException : AbpException
{
    public string? Code { get; set; }
    public string? Details { get; set; }
    public LogLevel LogLevel { get; set; }

    public BusinessException(string? code = null, string? message = null, string? details = null, Exception? innerException = null, LogLevel logLevel = LogLevel.Warning)
        : base(message, innerException)
    {
        Code = code;
        Details = details;
        LogLevel = logLevel;
    }
}

public class UserFriendlyException : BusinessException
{
    public UserFriendlyException(string message, string? code = null, string? details = null, Exception? innerException = null, LogLevel logLevel = LogLevel.Warning)
        : base(code, message, details, innerException, logLevel) { }
}

public interface IRemoteService { }

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
public class RemoteServiceAttribute : Attribute
{
    public bool IsEnabled { get; set; }
    public RemoteServiceAttribute(bool isEnabled = true) => IsEnabled = isEnabled;
}

public interface ISoftDelete
{
    bool IsDeleted { get; }
}
