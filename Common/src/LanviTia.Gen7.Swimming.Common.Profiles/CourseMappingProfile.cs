using AutoMapper;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.Common.Profiles
{
    /// <summary>Maps the timer's serial course configurations to the client's course mappings.</summary>
    public class CourseMappingProfile : Profile
    {
        public CourseMappingProfile()
        {
            // The segments are looked up by id afterwards, from the timer's segment list.
            CreateMap<SerialCourseConfig, CourseMapping>()
                .ForMember(m => m.NearEndSegment, o => o.Ignore())
                .ForMember(m => m.FarEndSegment, o => o.Ignore());
        }
    }
}
