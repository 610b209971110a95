/*
 * Turns categorical strings into numeric vectors through the OpenAI embeddings API.
 * GetEmbeddingDictionary collects every distinct value across all columns and calls GetEmbedding
 * once per value. It returns a dictionary keyed by the original string, which the clustering code
 * uses to look up embeddings. GetEmbedding reads the key and optional endpoint from the
 * environment on every call and waits for each request to finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenAI.Embeddings;
namespace IxroLia
{
    public class VectorEmbeddings
    {
        /// <summary>
        /// The embedding service's key, from the environment variable OPENAI_API_KEY (read beside
        /// OPENAI_BASE_URL).
        /// </summary>
        public static string OpenAiApiKey => Environment.GetEnvironmentVariable("OPENAI_API_KEY") ?? "";

        /// <summary>
        /// Builds a new client on every call and returns the service's vector converted to doubles.
        /// </summary>
        public static double[] GetEmbedding(string text)
        {
            // The 128-dimension setting decides the vector length used by every centroid
            // computation.
            // OPENAI_BASE_URL, when set, points the client at another embeddings endpoint.
            var endpoint = Environment.GetEnvironmentVariable("OPENAI_BASE_URL");
            var embeddingClient = string.IsNullOrEmpty(endpoint)
                ? new EmbeddingClient("text-embedding-3-large", OpenAiApiKey)
                : new EmbeddingClient("text-embedding-3-large", new System.ClientModel.ApiKeyCredential(OpenAiApiKey), new OpenAI.OpenAIClientOptions { Endpoint = new Uri(endpoint) });
            var options = new EmbeddingGenerationOptions()
            {
                Dimensions = 128
            };

            // The text is lowercased before sending, so values that differ only in case produce
            // the same request, although the dictionary still stores them under separate keys.
            var _text = text.ToLower();
            var embedding = embeddingClient.GenerateEmbedding(_text, options);
            var embeddingVector = embedding.Value.ToFloats().ToArray();
            // Each float element is widened to double to match the double arrays used throughout
            // the clustering code.
            return embeddingVector.Select(x => (double)x).ToArray();
        }

        //Gets embeddings for each categorical data point
        public static IDictionary<string, double[]> GetEmbeddingDictionary(IList<string[]> catData)
        {
            // The column count comes from the first row, so catData must not be empty.
            var columns = catData[0].Length;

            var catDataByColumn = new string[columns][];
            for (int i = 0; i < columns; i++)
            {
                catDataByColumn[i] = new string[catData.Count];
                for (int j = 0; j < catData.Count; j++)
                {
                    catDataByColumn[i][j] = catData[j][i];
                }
            }

            var allUniqueValues = new List<string>();

            for (int i = 0; i < columns; i++)
            {
                var uniqueValues = catDataByColumn[i].Distinct().ToList();
                allUniqueValues.AddRange(uniqueValues);
            }
            var vectorEmbeddings = new Dictionary<string, double[]>();
            for (int i = 0; i < allUniqueValues.Count; i++)
            {
                // Values are deduplicated within each column first, and again across columns by
                // this check, so a value that appears in several columns is requested only once.
                if (!vectorEmbeddings.ContainsKey(allUniqueValues[i]))
                    vectorEmbeddings.Add(allUniqueValues[i], GetEmbedding(allUniqueValues[i]));
            }
            return vectorEmbeddings;
        }
        

    }
}
