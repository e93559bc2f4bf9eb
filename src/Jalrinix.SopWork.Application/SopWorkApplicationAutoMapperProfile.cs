/*
 * Defines the AutoMapper conversions between the work-management entities and their transfer
 * objects. Most entities get a pair of maps: entity to read DTO, and create/update DTO back to
 * entity. Read maps check that every destination member is filled. Input maps use
 * MemberList.Source, so every input property must land somewhere. Members with no counterpart are
 * excluded through Ignore or DoNotValidate and are left at default values for the calling code to
 * fill after mapping.
 */
using AutoMapper;
using Jalrinix.AlertConfig.Configurations.Dtos;
using Jalrinix.SopWork.Commons;
using Jalrinix.SopWork.Commons.Dtos;
using Jalrinix.SopWork.Enums;
using Jalrinix.SopWork.PatrolItems;
using Jalrinix.SopWork.PatrolItems.Dtos;
using Jalrinix.SopWork.PatrolModels;
using Jalrinix.SopWork.PatrolModels.Dtos;
using Jalrinix.SopWork.Tagging;
using Jalrinix.SopWork.Tagging.Dtos;
using Jalrinix.SopWork.WorkFlows;
using Jalrinix.SopWork.WorkFlows.Dtos;
using Jalrinix.SopWork.WorkResults;
using Jalrinix.SopWork.WorkResults.Dtos;
using Jalrinix.SopWork.WorkResults.Etos;
using Jalrinix.SopWork.WorkResults.WorkOrders;
using Jalrinix.SopWork.Works;
using Jalrinix.SopWork.Works.Dtos;
using Volo.Abp.AutoMapper;
using Jalrinix.SopWork.WorkTasks;
using Jalrinix.SopWork.WorkTasks.Dtos;

namespace Jalrinix.SopWork;

public class SopWorkApplicationAutoMapperProfile : Profile
{


    /// <summary>
    /// All maps are registered in the constructor. They are frozen once the configuration is built,
    /// so a map added elsewhere at runtime is not part of this profile.
    /// </summary>
    public SopWorkApplicationAutoMapperProfile()
    {
        CreateMap<BaseData, BaseDataDto>();
        // MemberList.Source turns configuration validation around: each property of the input DTO
        // must match a member on the entity. A new DTO property with no entity counterpart fails
        // validation, while entity members missing from the DTO are allowed.
        CreateMap<CreateUpdateBaseDataDto, BaseData>(MemberList.Source);


        CreateMap<PatrolItem, PatrolItemDto>();
        CreateMap<CreateUpdatePatrolItemDto, PatrolItem>(MemberList.Source);

        CreateMap<PatrolItemWarn, PatrolItemWarnDto>();
        CreateMap<CreateUpdatePatrolItemWarnDto, PatrolItemWarn>(MemberList.Source);


        CreateMap<PatrolModel, PatrolModelDto>();
        CreateMap<CreateUpdatePatrolModelDto, PatrolModel>(MemberList.Source);


        // NeedSync has no source on the entity, so it is ignored to pass destination validation
        // and comes out at its default value.
        CreateMap<PatrolModelItem, PatrolModelItemDto>()
            .Ignore(x => x.NeedSync);
        CreateMap<CreateUpdatePatrolModelItemDto, PatrolModelItem>(MemberList.Source);


        CreateMap<PatrolModelItemWarn, PatrolModelItemWarnDto>();
        CreateMap<CreateUpdatePatrolModelItemWarnDto, PatrolModelItemWarn>(MemberList.Source);

        
        // 标签

        CreateMap<Tag, TagDto>();
        CreateMap<CreateUpdateTagDto, Tag>(MemberList.Source);
        
        
        
        CreateMap<WorkFlow, WorkFlowDto>();
        // DoNotValidate only exempts WorkFlowPointDtos from the source-member check. A same-named
        // destination member, if one existed, would still be mapped.
        CreateMap<CreateUpdateWorkFlowDto, WorkFlow>(MemberList.Source)
            .ForSourceMember(x => x.WorkFlowPointDtos, d => d.DoNotValidate());
        // Both the point collection and IsPublishSnapshot are excused from validation, since
        // neither has a matching entity member to map into.
        CreateMap<CreateWorkFlowDto, WorkFlow>(MemberList.Source)
            .ForSourceMember(x => x.WorkFlowPoints, d => d.DoNotValidate())
            .ForSourceMember(x => x.IsPublishSnapshot, d => d.DoNotValidate());


        CreateMap<WorkFlowPoint, WorkFlowPointDto>();
        CreateMap<CreateUpdateWorkFlowPointDto, WorkFlowPoint>(MemberList.Source); 



        CreateMap<WorkFlowSnapshot, WorkFlowSnapshotDto>();
        CreateMap<CreateUpdateWorkFlowSnapshotDto, WorkFlowSnapshot>(MemberList.Source);
        

        CreateMap<Work, WorkDto>();
        CreateMap<CreateUpdateWorkDto, Work>(MemberList.Source);


        CreateMap<WorkItem, WorkItemDto>()
            .Ignore(x => x.NeedSync)
            .Ignore(x => x.AlertConfigurations);
        CreateMap<CreateUpdateWorkItemDto, WorkItem>(MemberList.Source);


        CreateMap<WorkItemWarn, WorkItemWarnDto>();
        CreateMap<CreateUpdateWorkItemWarnDto, WorkItemWarn>(MemberList.Source);


        // The five ignored members are not derived from the entity and stay at their defaults
        // after mapping, so any caller that needs them must set them itself.
        CreateMap<WorkTaskResult, WorkTaskResultDto>()
            .Ignore(x => x.WorkTask)
            .Ignore(x => x.ProcessTaskDtos)
            .Ignore(x => x.WorkTaskResultStatistics)
            .Ignore(x => x.WorksCount)
            .Ignore(x => x.StopDeviceCount);
        CreateMap<CreateUpdateWorkTaskResultDto, WorkTaskResult>(MemberList.Source);


        CreateMap<WorkResult, WorkResultDto>()
            .Ignore(x => x.ResultStatusName)
            .Ignore(x => x.ResultStatusValue)
            .Ignore(x => x.TaskResult);
        CreateMap<CreateUpdateWorkResultDto, WorkResult>(MemberList.Source);
        // MemberList.None skips validation on both sides. Unmatched members are silently left
        // alone, and ResultProperty is routed explicitly because its name differs from
        // WorkResultProperty.
        CreateMap<SubmitWorkResultDto, WorkResult>(MemberList.None)
            .ForMember(x => x.WorkResultProperty, o => o.MapFrom(x => x.ResultProperty));
        CreateMap<SubmitWorkResultItemDto, WorkResultItem>(MemberList.None);

        CreateMap<WorkResultItem, WorkResultItemDto>();
        CreateMap<CreateUpdateWorkResultItemDto, WorkResultItem>(MemberList.Source);


        CreateMap<WorkExecutor, WorkExecutorDto>();
        CreateMap<CreateUpdateWorkExecutorDto, WorkExecutor>(MemberList.Source);

        CreateMap<WorkExecutorPause, WorkExecutorPauseDto>();
        CreateMap<CreateUpdateWorkExecutorPauseDto, WorkExecutorPause>(MemberList.Source);


        CreateMap<WorkTeamWorker, WorkTeamWorkerDto>();
        CreateMap<WorkPoint, WorkPointDto>();
        CreateMap<CreateUpdateWorkPointDto, WorkPoint>(MemberList.Source);


        // 工作任务
        CreateMap<WorkTask, WorkTaskDto>();
        CreateMap<CreateUpdateWorkTaskDto, WorkTask>(MemberList.Source)
            .ForSourceMember(x => x.WorkTaskResultId, d => d.DoNotValidate())
            .ForSourceMember(x => x.IsCompleted, d => d.DoNotValidate());




        

        CreateMap<WorkResultItemRecord, WorkResultItemRecordDto>();
        CreateMap<CreateUpdateWorkResultItemRecordDto, WorkResultItemRecord>(MemberList.Source);

        CreateMap<WorkTaskResultAttachment, WorkTaskResultAttachmentDto>();



        // The same entity also maps to an event object. The three ignored members have no entity
        // source and remain at their defaults.
        CreateMap<WorkTaskResult, WorkTaskResultEto>()
            .Ignore(x => x.EntityType)
            .Ignore(x => x.KeysAsString)
            .Ignore(x => x.Properties);


        // Passing MemberList.Destination spells out the default rule: every DTO member must be
        // matched.
        CreateMap<WorkTaskResultStatistics, WorkTaskResultStatisticsDto>(MemberList.Destination);


        CreateMap<WorkResultWorkOrderRecord, WorkResultWorkOrderRecordDto>();


        // The analysis projection requires every DTO member except PlanBeginTime to be matched
        // from WorkResult.
        CreateMap<WorkResult, WorkResultAnalysisDto>(MemberList.Destination)
            .Ignore(x=>x.PlanBeginTime);
        CreateMap<WorkResultItem, WorkItemResultAnalysisDto>(MemberList.Destination);
        // WorkResultItem feeds two different DTOs, and each map is validated on its own
        // destination members.
        CreateMap<WorkResultItem, FieldDisplayDto>(MemberList.Destination);
    }

}
