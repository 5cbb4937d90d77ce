/*
 * AutoMapper profile that converts workflow results and task results between stored, domain and
 * API shapes. A stored result keeps its workflow as JSON text, and the domain model holds the
 * deserialized ScheduledWorkflow object. Mapping to the domain model rebuilds that object. The
 * reverse map and the API map flatten it back to its Id plus freshly serialized JSON. Task-result
 * maps flatten the parent result and the task into ids and a description.
 */
using AutoMapper;
using QuasaRia.Core.ApiClient.Models.Scheduler;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;
using System.Collections.Generic;

namespace QuasaRia.Core.Scheduler.ClassMapping
{
  public class SchedulerClassMappings : Profile
  {
    public SchedulerClassMappings()
    {
      CreateMap<WorkflowResult, WorkflowResultModel>()
         .ForMember(dest => dest.ScheduledWorkflow, m => { m.Ignore(); })
         .ForMember(dest => dest.TaskRunResults, m => m.Ignore())
         .ForMember(dest => dest.Errors, m => m.Ignore())
         .AfterMap((src, dest) =>
         {
           // Messages collected by the deserializer stay local and are not copied into
           // dest.Errors.
           IEnumerable<ValidationMessage> workflowSerializerErrors;
           var serializer = new GenericJsonSerializer<ScheduledWorkflow>();
           var sw = serializer.Deserialize(src.SerializedWorkflow, out workflowSerializerErrors);
           dest.ScheduledWorkflow = sw;
         })
        .ReverseMap()
        .ForMember(d => d.ScheduledWorkflowId, op => op.MapFrom(s => s.ScheduledWorkflow.Id))
        .ForMember(d => d.SerializedWorkflow, op => op.MapFrom(s => Serialize(s.ScheduledWorkflow)));

      CreateMap<WorkflowResultModel, WorkflowResultApiModel>()
        .ForMember(d => d.ScheduledWorkflowId, op => op.MapFrom(s => s.ScheduledWorkflow.Id))
        .ForMember(d => d.SerializedWorkflow, op => op.MapFrom(s => Serialize(s.ScheduledWorkflow)));

      // Task results keep only scalar references: the parent result's Id, the task's Id and its
      // Description.
      CreateMap<WorkflowTaskResultModel, WorkflowTaskResult>()
        .ForMember(d => d.ScheduledWorkflowResultId, op => op.MapFrom(s => s.ScheduledWorkflowResult.Id))
        .ForMember(d => d.TaskId, op => op.MapFrom(s => s.Task.Id))
        .ForMember(d => d.TaskDescription, op => op.MapFrom(s => s.Task.Description));

      CreateMap<WorkflowTaskResultModel, WorkflowTaskResultApiModel>()
        .ForMember(d => d.ScheduledWorkflowResultId, op => op.MapFrom(s => s.ScheduledWorkflowResult.Id))
        .ForMember(d => d.TaskId, op => op.MapFrom(s => s.Task.Id))
        .ForMember(d => d.TaskDescription, op => op.MapFrom(s => s.Task.Description));

      CreateMap<WorkflowResultApiModel, WorkflowResult>().ReverseMap();

      CreateMap<WorkflowTaskResultApiModel, WorkflowTaskResult>().ReverseMap();
    }

    /// <summary>
    /// Builds a new serializer on each call.
    /// </summary>
    private string Serialize(ScheduledWorkflow workflow)
    {
      return new GenericJsonSerializer<ScheduledWorkflow>().Serialize(workflow);
    }

  }
}
