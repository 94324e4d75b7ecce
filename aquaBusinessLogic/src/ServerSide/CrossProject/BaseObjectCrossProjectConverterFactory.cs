/*
 * Creates cross-project converters for copying base objects between projects, and caches one per
 * source and target project pair for the lifetime of the factory. A field-matching converter is
 * used unless the configuration contains custom settings, in which case the configuration-based
 * converter is used. Both kinds get the configuration's format and text cultures.
 */
using System.Collections.Generic;
using aqua.CrossProject;
using aqua.CrossProject.Converter;
using aqua.Dto.Customization;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Utils.Touples;

namespace aqua.BusinessLogic.ServerSide.CrossProject
{
    public class BaseObjectCrossProjectConverterFactory
    {
        /// <summary>
        /// Keyed only by source and target project ids, so the target folder and configuration
        /// given on the first call for a pair decide the converter returned for every later call
        /// with that pair.
        /// </summary>
        private readonly IDictionary<Pair<int, int>, AbstractBaseObjectCrossProjectConverter> _Cache = new Dictionary<Pair<int, int>, AbstractBaseObjectCrossProjectConverter>();

        public AbstractBaseObjectCrossProjectConverter GetConverter(int _sourceProjectId, int _targetProjectId, int _targetFolderId, ConversionConfiguration _config)
        {
            Pair<int, int> key = new Pair<int, int>(_sourceProjectId, _targetProjectId);

            if (!_Cache.ContainsKey(key))
            {
                ProjectTemplate sourceProjectTemplate = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_sourceProjectId);
                // The target template is resolved for the target folder, while the source uses the
                // project's complete template.
                ProjectTemplate targetProjectTemplate = ProjectCache.Instance.GetProjectTemplateByProjectFolder(_targetProjectId, _targetFolderId);

                if (!_config.ContainsCustomConfiguration())
                {
                    AbstractBaseObjectCrossProjectConverter converter = new FieldMatchingBaseObjectCrossProjectConverter(sourceProjectTemplate,
                                                                                                                         targetProjectTemplate,
                                                                                                                         UserDataManager.GetAllUsers());
                    converter.SetCultures(_config.CultureForFormats, _config.CultureForTexts);
                    _Cache.Add(key, converter);
                }
                else
                {
                    AbstractBaseObjectCrossProjectConverter converter = new ConfigurationBasedCrossProjectConverter(sourceProjectTemplate,
                                                                                                                    targetProjectTemplate, UserDataManager.GetAllUsers(), _config);
                    converter.SetCultures(_config.CultureForFormats, _config.CultureForTexts);
                    _Cache.Add(key, converter);
                }

            }

            return _Cache[key];
        }



    }
}
