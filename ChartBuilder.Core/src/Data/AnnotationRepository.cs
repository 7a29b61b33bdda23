/*
 * Loads ChartAnnotation records, each holding a collection of Annotations, through the generic
 * Repository base with a JSON converter for annotations. Every read override awaits the base load
 * and then copies the parent record's ContentID onto each child annotation, so callers get
 * children already tagged with the content they belong to.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Data
{
    public class AnnotationRepository : Repository<ChartAnnotation, ChartAnnotationBlob>, IAnnotationRepository
    {
        /// <summary>
        /// The annotation converter reaches the base inside these serializer settings; the other
        /// repositories here pass only the account provider.
        /// </summary>
        public AnnotationRepository(IAccountProvider accountProvider) : base(accountProvider, new JsonSerializerSettings
        {
            Converters = { new Converters.JsonAnnotationConverter() }
        })
        {
        }

        public override async Task<List<ChartAnnotation>> GetAllAsync(ContextType context)
        {
            var returnList = await base.GetAllAsync(context);
            foreach(var chart in returnList)
            {
                // For example, a record with ContentID 42 and three annotations leaves all three
                // annotations with ContentID 42.
                foreach(var annotation in chart.Annotations)
                {
                    annotation.ContentID = chart.ContentID;
                }
            }
            return returnList;
        }

        public override async Task<List<ChartAnnotation>> GetAsync(IEnumerable<int> ids, ContextType context)
        {
            var returnList = await base.GetAsync(ids, context);
            foreach (var chart in returnList)
            {
                foreach (var annotation in chart.Annotations)
                {
                    annotation.ContentID = chart.ContentID;
                }
            }
            return returnList;
        }

        public override async Task<ChartAnnotation> GetAsync(int id, ContextType context)
        {
            var annotation = await base.GetAsync(id, context);
            // A null result is passed back unchanged without touching Annotations.
            if(annotation != null)
            {
                foreach (var ann in annotation.Annotations)
                {
                    ann.ContentID = annotation.ContentID;
                }
            }
            return annotation;
        }
    }
}
