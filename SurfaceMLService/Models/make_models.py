#!/usr/bin/env python3
"""Placeholders for the trained ONNX models of SurfaceMLService: the plainest models with the inputs and outputs
that the code binds and reads, computing their outputs from their inputs. They are not the trained models.

  pcc.onnx                   PCC (PccModel.cs): the on-battery probability is the mean of the isOnBattery_* inputs;
                             outputs label (int64 [1]) and probabilities (float [1,2]).
  predictive_hibernate.onnx  Predictive Hibernate (PredictiveHibernateModel.cs): the hibernate probability is the share
                             of the IsUserActive_* windows without user activity; outputs output_label (int64 [N]) and
                             output_probability (a sequence of maps int64 -> float).
The label is the likelier class. Run with Debian's python3-onnx:  /usr/bin/python3 make_models.py
"""
import os
from onnx import TensorProto, ValueInfoProto, helper, checker, save

HERE = os.path.dirname(os.path.abspath(__file__))
ACTIVE_WINDOWS = [1, 2, 3, 4, 5, 6, 7, 52, 53, 54, 55, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 76, 77, 78, 79,
                  80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93, 94, 95, 376, 377, 378, 379, 560, 561, 562,
                  563, 656, 657, 658, 659, 664, 665, 666, 667]


def const(name, values, dims):
    return helper.make_node('Constant', [], [name], value=helper.make_tensor(name + '_t', TensorProto.FLOAT, dims, values))


def two_classes(nodes, p1, prefix):
    """probabilities [N,2] = [1 - p1, p1] and the label of the likelier class."""
    nodes += [const(prefix + 'one', [1.0], [1, 1]),
              helper.make_node('Sub', [prefix + 'one', p1], [prefix + 'p0']),
              helper.make_node('Concat', [prefix + 'p0', p1], [prefix + 'probs'], axis=1)]
    return prefix + 'probs'


def save_model(graph, name, ml=False):
    opsets = [helper.make_opsetid('', 13)] + ([helper.make_opsetid('ai.onnx.ml', 1)] if ml else [])
    model = helper.make_model(graph, opset_imports=opsets, producer_name='SurfaceMLService placeholder')
    model.ir_version = 8
    checker.check_model(model)
    save(model, os.path.join(HERE, name))


def pcc():
    batteries = ['isOnBattery_' + s for s in ['tprev', 't23', 't24', 'yt1', 'yt24', 'p1t0', 'p1t24', 'p2t0', 'p2t24']]
    screens = ['isScreenOff_' + s for s in ['tprev', 't23', 't24', 'p1t0', 'p2t0']]
    inputs = [helper.make_tensor_value_info(n, TensorProto.FLOAT, [1, 1]) for n in batteries + screens]
    inputs += [helper.make_tensor_value_info(n, TensorProto.STRING, [1, 1]) for n in ['DeviceTimezone', 'DOW', 'HOD']]
    nodes = [helper.make_node('Concat', batteries, ['battery'], axis=1),
             helper.make_node('ReduceMean', ['battery'], ['p1'], axes=[1], keepdims=1)]
    probs = two_classes(nodes, 'p1', '')
    nodes += [helper.make_node('Identity', [probs], ['probabilities']),
              helper.make_node('ArgMax', [probs], ['label'], axis=1, keepdims=0)]
    outputs = [helper.make_tensor_value_info('label', TensorProto.INT64, [1]),
               helper.make_tensor_value_info('probabilities', TensorProto.FLOAT, [1, 2])]
    save_model(helper.make_graph(nodes, 'pcc_placeholder', inputs, outputs), 'pcc.onnx')


def predictive_hibernate():
    strings = ['ScreenOffEnterReason', 'DOW', 'HOD', 'ProductName', 'ProductLine']
    bools = ['IsPowerSourceAc', 'IsAudioActive', 'IsHibernateEnabled', 'IsEnergySaverActive', 'IsCommercial', 'IsEducation']
    longs = ['HibernateTimeoutSettingInSec', 'HibernateBudgetPercentage', 'EntryBatteryRemainingCapacity', 'EntryBatteryFullCapacity']
    active = ['IsUserActive_%d' % i for i in ACTIVE_WINDOWS]
    on_ac = ['IsOnAc_%d' % i for i in ACTIVE_WINDOWS]
    inputs = [helper.make_tensor_value_info(n, TensorProto.STRING, ['N', 1]) for n in strings]
    inputs += [helper.make_tensor_value_info(n, TensorProto.BOOL, ['N', 1]) for n in bools + active + on_ac]
    inputs += [helper.make_tensor_value_info(n, TensorProto.INT64, ['N', 1]) for n in longs]
    nodes = [helper.make_node('Concat', active, ['active'], axis=1),
             helper.make_node('Cast', ['active'], ['active_f'], to=TensorProto.FLOAT),
             helper.make_node('ReduceMean', ['active_f'], ['active_share'], axes=[1], keepdims=1),
             const('one_h', [1.0], [1, 1]),
             helper.make_node('Sub', ['one_h', 'active_share'], ['p1'])]
    probs = two_classes(nodes, 'p1', 'h_')
    nodes += [helper.make_node('ArgMax', [probs], ['output_label'], axis=1, keepdims=0),
              helper.make_node('ZipMap', [probs], ['output_probability'], domain='ai.onnx.ml', classlabels_int64s=[0, 1])]
    probability = ValueInfoProto(name='output_probability')
    probability_map = probability.type.sequence_type.elem_type.map_type
    probability_map.key_type = TensorProto.INT64
    probability_map.value_type.tensor_type.elem_type = TensorProto.FLOAT
    outputs = [helper.make_tensor_value_info('output_label', TensorProto.INT64, ['N']), probability]
    save_model(helper.make_graph(nodes, 'predictive_hibernate_placeholder', inputs, outputs), 'predictive_hibernate.onnx', ml=True)


if __name__ == '__main__':
    pcc()
    predictive_hibernate()
