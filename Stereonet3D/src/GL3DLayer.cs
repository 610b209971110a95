using OpenTK.Graphics.OpenGL;

namespace Stereonet3D
{
    /// <summary>
    /// 3Dレイヤー管理クラス。I3DEntityインターフェースを使って、
    /// 生成者と描画者(シェーダー)のペアで各エンティティを管理する。
    /// 
    /// 【主な機能】
    /// - 各シェーダーごとにまとめて管理（orderedShaders）。
    /// - 各シェーダーで Use() を呼び、そのシェーダーを使うエンティティを Draw() する仕組み。
    /// - シェーダーの優先順はペア定義（I3DEntity.Shader）で自動的に保持。
    /// - 外部からは AddEntity でエンティティ単位で登録/削除可能。
    /// </summary>
    public class GL3DLayer
    {
        // エンティティ一覧
        private readonly List<I3DEntity> entities = new();

        // シェーダー→そのシェーダーを使うエンティティのリスト（高速化用）
        private readonly Dictionary<Shader, List<I3DEntity>> shaderToEntities = new();

        /// <summary>
        /// 各シェーダーごとにエンティティをまとめ、ペアで管理するリスト
        /// シェーダーの描画順もここで決定できる
        /// </summary>
        private List<Shader> orderedShaders = new();

        // シェーダーごとの最小整列順序を記録（優先度計算の最適化）
        private readonly Dictionary<Shader, int> shaderMinPassOrder = new();

        // Layer-wide invalidation callback. Serves as the only channel to request
        // that the overlay/viewport schedule a new render pass.
        private Action? _invalidateCallback;

        /// <summary>
        /// Registers the callback that is notified whenever this layer changes.
        /// </summary>
        public void SetInvalidateCallback(Action invalidateCallback)
        {
            _invalidateCallback = invalidateCallback;
        }

        // Forwards an entity's invalidation request to the layer-wide callback.
        private void OnEntityInvalidateRequested()
        {
            _invalidateCallback?.Invoke();
        }

        // エンティティ（I3DEntity）を追加し、シェーダーリストへ自動登録
        public void AddEntity(I3DEntity entity)
        {
            entities.Add(entity);
            var shader = entity.Shader; // 生成者と描画者のペア

            // シェーダーごとにエンティティリストへ登録（初めてのシェーダーならリスト新規作成）
            if (!shaderToEntities.TryGetValue(shader, out var list))
            {
                list = new List<I3DEntity>();
                shaderToEntities[shader] = list;
                orderedShaders.Add(shader);

                // The pass order is cached here when the shader is first seen, so later lookups
                // can reuse it without calling ShaderPassOrder again.
                shaderMinPassOrder[shader] = ShaderPassOrder.Get(shader);
            }
            list.Add(entity);

            // 最小整列順序も記録
            shaderMinPassOrder[shader] = ShaderPassOrder.Get(shader);
            
            // シェーダーの優先順を毎回ソートして正しい順に並べる
            orderedShaders.Sort((a, b) => ShaderPassOrder.Get(a).CompareTo(ShaderPassOrder.Get(b)));

            // Subscribing lets a change inside one entity reach the layer-wide callback, which is
            // the only path for asking for a redraw.
            entity.InvalidateRequested += OnEntityInvalidateRequested;
            _invalidateCallback?.Invoke();
        }

        // エンティティ（I3DEntity）を削除し、シェーダーリストからも除去。
        // シェーダーの使用者が0になったらリスト自体を削除。
        public void RemoveEntity(I3DEntity entity)
        {
            entities.Remove(entity);
            // The handler is removed before Dispose so that a disposed entity can no longer
            // trigger redraws through this layer.
            entity.InvalidateRequested -= OnEntityInvalidateRequested;
            var shader = entity.Shader;
            if (shaderToEntities.TryGetValue(shader, out var list))
            {
                list.Remove(entity);
                // Once a shader has no entities left, it is dropped from both collections, so
                // DrawWithShaderSelection stops calling Use() on it.
                if (list.Count == 0)
                {
                    shaderToEntities.Remove(shader);
                    orderedShaders.Remove(shader);
                }
            }
            // 削除したエンティティのリソースを解放する
            entity.Dispose();
            _invalidateCallback?.Invoke();
        }

        // 全エンティティと関連データを消去
        public void Clear()
        {
            // Clear disposes entities and unsubscribes their InvalidateRequested handlers,
            // but shaderMinPassOrder keeps its entries.
            foreach (var entity in entities)
            {
                entity.InvalidateRequested -= OnEntityInvalidateRequested;
                entity.Dispose();
            }
            entities.Clear();
            shaderToEntities.Clear();
            orderedShaders.Clear();
        }

        // 各シェーダーごとにまとめてDrawする（シェーダーの切り替えを減らす）
        /// <summary>
        /// シェーダーごとに描画を行います。主なステップは以下の通りです：
        /// 1. orderedShadersの順序で各シェーダーを使い、Use()でシェーダープログラムを有効化し、そのシェーダーを使う表示中のエンティティをまとめて描画します。
        /// 2. この仕組みにより、同じシェーダーを繰り返しUse(GPUプログラム切り替え)することによるパフォーマンス低下を防ぎます。
        /// </summary>
        public void DrawWithShaderSelection()
        {
            foreach (var shader in orderedShaders)
            {
                // Use() runs once per shader even when every entity under it is hidden, because
                // visibility is only checked per entity below.
                shader.Use();
                
                // このシェーダーを使うすべてのエンティティを描画 
                if (shaderToEntities.TryGetValue(shader, out var entityList))
                {
                    foreach (var entity in entityList)
                    {
                        if (entity.IsVisible)
                        {
                            entity.Draw(shader);
                        }
                    }
                }
            }
        }
    }
}
